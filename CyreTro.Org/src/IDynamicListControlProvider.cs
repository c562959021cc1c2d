/*
 * Contracts for a dynamic list: one provider creates, updates and destroys item controls, and
 * another loads ranges of values asynchronously with a cancellation token.
 */
using System.Threading.Tasks;
using System.Threading;

using CyreTro.Os.App;

namespace CyreTro.Org
{
    public interface IDynamicListControlProvider<TControl, TValue>
    {
        TControl CreateBlankItem(int aRingIndex);
        IControl GetRootControl(TControl aControl);
        void UpdateItem(TControl aItem, int aIndex, TValue aValue);
        void DestroyItem(TControl aControl);
        int Height { get; }
    }

    public interface IDynamicListGroupControlProvider<TControl, TValue> : IDynamicListControlProvider<TControl, TValue>
    {
        /// <summary>
        /// Supplies an array of heights, in addition to the single Height of the base provider.
        /// </summary>
        int[] ControlHeights { get; }
    }

    public interface IDynamicListValueProvider<TValue>
    {
        Task<LoadedRange<TValue>> LoadRange(IndexRange aRange, CancellationToken aCancelToken);
    }
}

using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// An ordered list that watchers follow: OrderedOpen, one OrderedAdd per item present, then
    /// OrderedInitialised; each change after that; OrderedClose on RemoveWatcher.
    /// </summary>
    public interface IWatchableOrdered<T> : IWatchableThread
    {
        IEnumerable<T> Values { get; }
        void AddWatcher(IOrderedWatcher<T> aWatcher);
        void RemoveWatcher(IOrderedWatcher<T> aWatcher);
    }
}

/*
 * Declares the callbacks for a keyed value that opens, updates and closes.
 */
namespace CyreTro.Os.App
{
    public interface IWatcher<T>
    {
        void ItemOpen(string aId, T aValue);
        void ItemUpdate(string aId, T aValue, T aPrevious);
        void ItemClose(string aId, T aValue);
    }
}

/*
 * Declares the callbacks a watcher of an ordered list receives, with each change carrying its
 * position.
 */
namespace CyreTro.Os.App
{
    public interface IOrderedWatcher<T>
    {
        void OrderedOpen();
        void OrderedInitialised();
        void OrderedClose();
        void OrderedAdd(T aItem, uint aIndex);
        void OrderedMove(T aItem, uint aFrom, uint aTo);
        void OrderedRemove(T aItem, uint aIndex);
    }
}

/*
 * Declares the callbacks a watcher of an unordered collection receives, where changes carry no
 * position.
 */
namespace CyreTro.Os.App
{
    public interface IUnorderedWatcher<T>
    {
        void UnorderedOpen();
        void UnorderedInitialised();
        void UnorderedClose();
        void UnorderedAdd(T aItem);
        void UnorderedRemove(T aItem);
    }
}

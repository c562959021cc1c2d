/*
 * Lets unordered watchers be added and removed on a watchable thread.
 */
namespace CyreTro.Os.App
{
    public interface IWatchableUnordered<T> : IWatchableThread
    {
        void AddWatcher(IUnorderedWatcher<T> aWatcher);
        void RemoveWatcher(IUnorderedWatcher<T> aWatcher);
    }
}

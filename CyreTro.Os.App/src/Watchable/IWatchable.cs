namespace CyreTro.Os.App
{
    /// <summary>
    /// A value that watchers follow: AddWatcher opens the watcher with the current value,
    /// each change updates it and RemoveWatcher closes it.
    /// </summary>
    public interface IWatchable<T>
    {
        string Id { get; }
        T Value { get; }
        void AddWatcher(IWatcher<T> aWatcher);
        void RemoveWatcher(IWatcher<T> aWatcher);
    }
}

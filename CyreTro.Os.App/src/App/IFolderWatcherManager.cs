using System;

namespace CyreTro.Os.App
{
    public interface IFolderWatcherManager
    {
        /// <summary>
        /// Calls aChanged with the folder when something in it changes, until the result is disposed.
        /// </summary>
        IDisposable RegisterFolderWatcher(string aDirectory, bool aRecursive, Action<string> aChanged);
    }
}

using System;
using System.IO;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Tells an app when files change in a folder it watches. The callback runs on the file
    /// system's thread and gets the folder.
    /// </summary>
    public class FolderWatcherManager : IDisposableFolderWatcherManager
    {
        public IDisposable RegisterFolderWatcher(string aDirectory, bool aRecursive, Action<string> aChanged)
        {
            Directory.CreateDirectory(aDirectory);
            var watcher = new FileSystemWatcher(aDirectory);
            watcher.IncludeSubdirectories = aRecursive;
            FileSystemEventHandler changed = (s, e) => aChanged(aDirectory);
            watcher.Changed += changed;
            watcher.Created += changed;
            watcher.Deleted += changed;
            watcher.Renamed += (s, e) => aChanged(aDirectory);
            watcher.EnableRaisingEvents = true;
            return watcher;
        }

        public void Dispose()
        {
        }
    }
}

using System;
using System.IO;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// The app's icons, one a platform.
    /// </summary>
    public interface IAppIcons
    {
        IAppIcon AppIconWindows { get; }
    }

    public interface IAppIcon
    {
        /// <summary>
        /// Calls aIconFile at once with the icon's file (relative to the app path), and again each
        /// time the file changes, until the result is disposed.
        /// </summary>
        IDisposable CreateWatcher(Action<string> aIconFile);
    }

    public class AppIcons : IAppIcons
    {
        private readonly IAppIcon iAppIconWindows;

        public AppIcons(string aAppPath, string aIconFile)
        {
            iAppIconWindows = new AppIcon(aAppPath, aIconFile);
        }

        public IAppIcon AppIconWindows
        {
            get { return iAppIconWindows; }
        }
    }

    internal class AppIcon : IAppIcon
    {
        private readonly string iAppPath;
        private readonly string iFile;

        public AppIcon(string aAppPath, string aFile)
        {
            iAppPath = aAppPath;
            iFile = aFile;
        }

        public IDisposable CreateWatcher(Action<string> aIconFile)
        {
            string path = Path.Combine(iAppPath, iFile);
            var watcher = new FileSystemWatcher();
            if (Directory.Exists(Path.GetDirectoryName(path)))
            {
                watcher.Path = Path.GetDirectoryName(path);
                watcher.Filter = Path.GetFileName(path);
                watcher.Changed += (s, e) => aIconFile(iFile);
                watcher.Created += (s, e) => aIconFile(iFile);
                watcher.EnableRaisingEvents = true;
            }
            aIconFile(iFile);
            return watcher;
        }
    }
}

using System;
using System.IO;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// The app path is the program's folder. The user data path is a folder named after the app
    /// under the user's local application data ($XDG_DATA_HOME, else ~/.local/share, on Linux).
    /// </summary>
    public class PlatformPathsDefault : IPlatformPaths
    {
        private readonly string iAppPath;
        private readonly string iUserDataPath;

        public PlatformPathsDefault(IAppFactoryStandalone aAppFactory)
        {
            iAppPath = AppContext.BaseDirectory;
            iUserDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), aAppFactory.LegacyAppId);
        }

        public string AppPath
        {
            get { return iAppPath; }
        }

        public string UserDataPath
        {
            get { return iUserDataPath; }
        }
    }
}

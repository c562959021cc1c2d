/*
 * Holds which main tab source and view are in use. The internal setters let code in this assembly,
 * such as the JSON deserialiser, fill in the values.
 */
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib
{
    public class MainTabSettings : IMainTabSettings, ISerialisableSettings
    {
        public MainTabSettings()
        {
            NowPlayingView = false;
            CurrentSourceType = SourceType.NONE;
        }

        /// <summary>
        /// Copies both values from any IMainTabSettings.
        /// </summary>
        public MainTabSettings(IMainTabSettings aSettings)
        {
            NowPlayingView = aSettings.NowPlayingView;
            CurrentSourceType = aSettings.CurrentSourceType;
        }

        public bool NowPlayingView
        {
            get;
            internal set;
        }

        public SourceType CurrentSourceType
        {
            get;
            internal set;
        }
    }
}

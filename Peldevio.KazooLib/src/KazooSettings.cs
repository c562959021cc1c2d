/*
 * Keeps the app's per-view UI settings in one JSON store that the base class moderates. The
 * constructor first parses the runner's saved view state, then adds one watchable entry per id,
 * each with its own default object and a serialiser. The properties look those entries up by id,
 * so each property's type argument must match the type its id was added with. Five music-style
 * views share one serialiser, and four scrolling views share another.
 */
using System;
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views;
using CyreTro.Os;
using CyreTro.Av;
using CyreTro.Runner.Framework;

namespace Peldevio.KazooLib
{
    /// <summary>
    /// Typed accessors over stored JSON settings; each id names a separate stored entry, so
    /// renaming an id loses values saved under the old one.
    /// </summary>
    public class KazooSettings : ModeratedJsonSettings
    {
        /// <summary>
        /// Used only as the moderation interval handed to the base constructor; a larger value
        /// folds more changes into each write.
        /// </summary>
        const uint kModerationTimeout = 1000;

        /// <summary>
        /// Each constant is both a lookup key and a stored name, so all ten must stay distinct from
        /// one another.
        /// </summary>
        const string kIdMusicViewSettings = "Settings.MusicView";
        const string kIdTidalMusicViewSettings = "Settings.TidalView";
        const string kIdQobuzMusicViewSettings = "Settings.QobuzView";
        const string kIdPlaylistsMusicViewSettings = "Settings.PlaylistsView";
        const string kIdMainTabSettings = "Settings.MainTab";
        const string kIdRadioSettings = "Settings.Radio";
        const string kIdDiscSettings = "Settings.Disc";
        const string kIdExternalSettings = "Settings.External";
        const string kIdMultiroomSettings = "Settings.Multiroom";
        const string kIdTuneInViewSettings = "Settings.TuneIn";

        /// <summary>
        /// Starts from the view state saved in the runner's options and writes the whole state
        /// back there, at most once per kModerationTimeout, when any setting changes.
        /// </summary>
        public KazooSettings( IWatchableThread aWatchableThread, IPlatformRunnerOptions aPlatformRunnerOptions, ITagManager aTagManager )
            : base( aWatchableThread, kModerationTimeout, ParseJson( aPlatformRunnerOptions.WatchableViewStateOption.Value ), aJson => aPlatformRunnerOptions.SetViewStateOption( aJson.Serialise() ) )
        {
            // One serialiser instance, built with the tag manager, serves all five music-style
            // entries.
            var musicViewSerialiser = new MusicViewSettingsJsonSerialiser( aTagManager );
            // TuneIn is grouped with the music views, so it is stored and read as
            // IMusicViewSettings.
            foreach( string id in new string[] { kIdMusicViewSettings, kIdTidalMusicViewSettings, kIdQobuzMusicViewSettings, kIdPlaylistsMusicViewSettings, kIdTuneInViewSettings } )
            {
                // A new MusicViewSettings per id keeps each view's defaults separate, so changing
                // one view never changes another.
                Add( new WatchableJsonSettings<IMusicViewSettings>( aWatchableThread, id, new MusicViewSettings(), musicViewSerialiser ) );
            }
            // The main tab settings are the only entry with their own settings type.
            Add( new WatchableJsonSettings<IMainTabSettings>( aWatchableThread, kIdMainTabSettings, new MainTabSettings(), new MainTabSettingsJsonSerialiser() ) );
            // The four ids below share this serialiser but each gets its own ScrollSettings
            // default.
            var scrollSerialiser = new ScrollSettingsJsonSerialiser();
            foreach( string id in new string[] { kIdRadioSettings, kIdDiscSettings, kIdExternalSettings, kIdMultiroomSettings } )
            {
                Add( new WatchableJsonSettings<IScrollSettings>( aWatchableThread, id, new ScrollSettings(), scrollSerialiser ) );
            }
        }

        public IWatchableJsonSettings<IMusicViewSettings> TuneInViewSettings
        {
            // The type argument here must be IMusicViewSettings, because that is the type this id
            // was added with.
            get { return Get<IMusicViewSettings>( kIdTuneInViewSettings ); }
        }

        public IWatchableJsonSettings<IMusicViewSettings> MusicViewSettings
        {
            get { return Get<IMusicViewSettings>( kIdMusicViewSettings ); }
        }

        public IWatchableJsonSettings<IMusicViewSettings> TidalMusicViewSettings
        {
            get { return Get<IMusicViewSettings>( kIdTidalMusicViewSettings ); }
        }

        public IWatchableJsonSettings<IMusicViewSettings> QobuzMusicViewSettings
        {
            get { return Get<IMusicViewSettings>( kIdQobuzMusicViewSettings ); }
        }

        public IWatchableJsonSettings<IMusicViewSettings> PlaylistsMusicViewSettings
        {
            get { return Get<IMusicViewSettings>( kIdPlaylistsMusicViewSettings ); }
        }

        public IWatchableJsonSettings<IMainTabSettings> MainTabSettings
        {
            get { return Get<IMainTabSettings>( kIdMainTabSettings ); }
        }

        /// <summary>
        /// The four properties from here on read entries added as IScrollSettings in the second
        /// loop.
        /// </summary>
        public IWatchableJsonSettings<IScrollSettings> RadioSettings
        {
            get { return Get<IScrollSettings>( kIdRadioSettings ); }
        }

        public IWatchableJsonSettings<IScrollSettings> DiscSettings
        {
            get { return Get<IScrollSettings>( kIdDiscSettings ); }
        }

        public IWatchableJsonSettings<IScrollSettings> ExternalSettings
        {
            get { return Get<IScrollSettings>( kIdExternalSettings ); }
        }

        public IWatchableJsonSettings<IScrollSettings> MultiroomSettings
        {
            get { return Get<IScrollSettings>( kIdMultiroomSettings ); }
        }


        /// <summary>
        /// Bad or non-object JSON never throws: a parse error is logged and an empty object is
        /// returned, while valid JSON that is not an object gives null.
        /// </summary>
        static JsonObject ParseJson( string aJson )
        {
            try
            {
                // The `as` cast turns valid JSON that is not an object, such as an array, into
                // null instead of throwing.
                return JsonParser.Parse( aJson ) as JsonObject;
            }
            catch( Exception e )
            {
                // The whole exception is logged, which keeps the parse error visible even though
                // start-up goes on.
                UserLog.Instance.Write( "Exception parsing Kazoo UI State: " + e );
                // This runs inside the base constructor call, so catching here stops bad saved
                // state from aborting construction of the settings.
                return new JsonObject();
            }
        }
    }
}

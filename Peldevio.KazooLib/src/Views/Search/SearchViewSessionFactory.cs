/*
 * Factories that build a search session for a given per-search container and session-action
 * widget, so SearchView can make a fresh session each time it searches. The abstract base stores
 * the dependencies shared by both session kinds and leaves CreateSession to subclasses. One
 * subclass builds a tabbed session and also carries an alphamap flag and a playlists controller.
 * The other builds a content-directory session with a playlists controller. The dependencies a
 * factory holds go unchanged into every session it creates, while the container and widget come
 * from each call.
 */
using Peldevio.KazooLib.Lib;
using CyreTro.Os.App;
using Peldevio.KazooLib.Widgets;
using Peldevio.KazooLib.Views.Browse;
using Peldevio.KazooLib.Lib.ContentData;

namespace Peldevio.KazooLib.Views.Search
{
    /// <summary>
    /// Holds the shared dependencies as protected readonly fields so subclasses can pass them
    /// straight to session constructors.
    /// </summary>
    public abstract class SearchViewSessionFactoryBase : ISearchViewSessionFactory
    {
        protected readonly AppTab iAppTab;
        protected readonly MusicSubheaderWidget iSubHeaderWidget;
        protected readonly IProxyMediaEndpoint iMediaEndpoint;
        protected readonly IWatchable<IRoomController> iWatchableCurrentRoom;
        protected readonly MusicViewPersistence iPersistence;
        protected readonly ISearcher iSearcher;
        protected readonly string iNoDataText;
        protected readonly IMediaEndpointFavouritesManager iFavouritesManager;
        protected readonly IMediaEndpointProfile iEndpointProfile;

        public SearchViewSessionFactoryBase(
            AppTab aAppTab,
            MusicSubheaderWidget aSubHeaderWidget,
            IProxyMediaEndpoint aMediaEndpoint,
            IWatchable<IRoomController> aWatchableCurrentRoom,
            MusicViewPersistence aPersistence,
            ISearcher aSearcher,
            string aNoDataText,
            IMediaEndpointFavouritesManager aFavouritesManager,
            IMediaEndpointProfile aEndpointProfile)
        {
            iAppTab = aAppTab;
            iMediaEndpoint = aMediaEndpoint;
            iSubHeaderWidget = aSubHeaderWidget;
            iWatchableCurrentRoom = aWatchableCurrentRoom;
            iPersistence = aPersistence;
            iSearcher = aSearcher;
            iNoDataText = aNoDataText;
            iFavouritesManager = aFavouritesManager;
            iEndpointProfile = aEndpointProfile;
        }

        /// <summary>
        /// SearchView calls this after tearing down its previous session. It passes the container
        /// the new session should fill and the widget whose action reruns the search.
        /// </summary>
        public abstract ISearchViewSession CreateSession(IContainerControl aContainer, CreateSessionActionWidget aCreateSessionActionWidget);
    }

    public class SearchViewSessionFactoryTabs : SearchViewSessionFactoryBase
    {
        /// <summary>
        /// Passed only to the tabbed session; the content-directory factory has no such flag.
        /// </summary>
        private readonly bool iAlphamap;
        private readonly IPlaylistsController iPlaylists;

        public SearchViewSessionFactoryTabs(
            AppTab aAppTab,
            MusicSubheaderWidget aSubHeaderWidget,
            IProxyMediaEndpoint aMediaEndpoint,
            IWatchable<IRoomController> aWatchableCurrentRoom,
            MusicViewPersistence aPersistence,
            ISearcher aSearcher,
            string aNoDataText,
            bool aAlphamap,
            IPlaylistsController aPlaylists,
            IMediaEndpointFavouritesManager aFavouritesManager,
            IMediaEndpointProfile aEndpointProfile)
            : base(aAppTab, aSubHeaderWidget, aMediaEndpoint,aWatchableCurrentRoom, aPersistence, aSearcher, aNoDataText, aFavouritesManager, aEndpointProfile)
        {
            iAlphamap = aAlphamap;
            iPlaylists = aPlaylists;
        }

        /// <summary>
        /// Argument order follows the SearchViewSessionTabs constructor, with the alphamap flag
        /// between the endpoint profile and the playlists controller.
        /// </summary>
        public override ISearchViewSession CreateSession(IContainerControl aContainer, CreateSessionActionWidget aCreateSessionActionWidget)
        {
            return new SearchViewSessionTabs(
                iAppTab,
                aContainer,
                iSubHeaderWidget,
                iMediaEndpoint,
                iWatchableCurrentRoom,
                iPersistence,
                iSearcher,
                iNoDataText,
                aCreateSessionActionWidget,
                iEndpointProfile,
                iAlphamap, 
                iPlaylists,
                iFavouritesManager);
        }
    }

    public class SearchViewSessionFactoryContentDirectory : SearchViewSessionFactoryBase
    {
        private readonly IPlaylistsController iPlaylists;

        public SearchViewSessionFactoryContentDirectory(
            AppTab aAppTab,
            MusicSubheaderWidget aSubHeaderWidget,
            IProxyMediaEndpoint aMediaEndpoint,
            IWatchable<IRoomController> aWatchableCurrentRoom,
            MusicViewPersistence aPersistence,
            ISearcher aSearcher,
            string aNoDataText,
            IPlaylistsController aPlaylists,
            IMediaEndpointFavouritesManager aFavouritesManager,
            IMediaEndpointProfile aEndpointProfile)
            : base(aAppTab, aSubHeaderWidget, aMediaEndpoint, aWatchableCurrentRoom, aPersistence, aSearcher, aNoDataText, aFavouritesManager, aEndpointProfile)
        {
            iPlaylists = aPlaylists;
        }

        /// <summary>
        /// Forwards no alphamap flag; the created session builds its own browser container and root
        /// view inside aContainer.
        /// </summary>
        public override ISearchViewSession CreateSession(IContainerControl aContainer, CreateSessionActionWidget aCreateSessionActionWidget)
        {
            return new SearchViewSessionContentDirectory(
                    iAppTab,
                    aContainer,
                    iSubHeaderWidget,
                    iMediaEndpoint,
                    iWatchableCurrentRoom,
                    iPersistence,
                    iSearcher,
                    iNoDataText,
                    aCreateSessionActionWidget,
                    iEndpointProfile,
                    iPlaylists,
                    iFavouritesManager);
        }  
    }
}

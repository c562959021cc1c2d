/*
 * A search session that shows match results as tiles or list rows in a root view, and switches to
 * a content browser whenever that browser reports that back is available. The constructor builds a
 * hidden browser container and a SearchRootView inside the caller's container. It then binds to
 * the browser's back availability and to the persisted view settings. Search builds one match-item
 * result per tag in the endpoint profile; all of them feed the root view and share the caller's
 * callback.
 */
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;
using System.Collections.Generic;
using Peldevio.KazooLib.Views.Browse;
using System;
using Peldevio.KazooLib.Views.ContentView;
using Peldevio.KazooLib.Lib.ContentData;
using Peldevio.KazooLib.Views.ContentItemView;

namespace Peldevio.KazooLib.Views.Search
{
    public class SearchViewSessionContentDirectory : ISearchViewSession {
        private readonly AppTab iAppTab;
        private readonly IContainerControl iContainer;
        private readonly MusicSubheaderWidget iSubHeaderWidget;
        private readonly IProxyMediaEndpoint iMediaEndpoint;
        private readonly IWatchable<IRoomController> iWatchableCurrentRoom;
        private readonly MusicViewPersistence iPersistence;
        private readonly CreateSessionActionWidget iCreateSessionActionWidget;
        private readonly Binding<bool> iBackAvailableBinding;
        private readonly ContentBrowser iContentBrowser;
        private readonly IContainerControl iBrowserContainer;
        private readonly SearchRootView iSearchRootView;
        private readonly Binding<IMusicViewSettings> iWatchableSettingsBinding;
        private readonly IMediaEndpointFavouritesManager iFavouritesManager;
        private readonly IMediaEndpointProfile iEndpointProfile;

        /// <summary>
        /// Latest value from the browser's BackAvailable watchable; it decides which of the two
        /// views Refresh shows.
        /// </summary>
        private bool iBackAvailable;
        private bool iIsTileView;
        /// <summary>
        /// Results of the last Search, kept so that a change of view layout can show each of them
        /// again.
        /// </summary>
        private IList<ISearchViewResults> iResults;

        public SearchViewSessionContentDirectory(
            AppTab aAppTab,
            IContainerControl aContainer,
            MusicSubheaderWidget aSubHeaderWidget,
            IProxyMediaEndpoint aMediaEndpoint,
            IWatchable<IRoomController> aWatchableCurrentRoom,
            MusicViewPersistence aPersistence,
            ISearcher aSearcher,
            string aNoDataText,
            CreateSessionActionWidget aCreateSessionActionWidget,
            IMediaEndpointProfile aEndpointProfile,
            IPlaylistsController aPlaylists,
            IMediaEndpointFavouritesManager aFavouritesManager)
        {
            iAppTab = aAppTab;
            iContainer = aContainer;
            iMediaEndpoint = aMediaEndpoint;
            iSubHeaderWidget = aSubHeaderWidget;

            iWatchableCurrentRoom = aWatchableCurrentRoom;
            iPersistence = aPersistence;

            iCreateSessionActionWidget = aCreateSessionActionWidget;
            iEndpointProfile = aEndpointProfile;
            iFavouritesManager = aFavouritesManager;

            // Starts hidden; Refresh makes it visible only when back is available.
            iBrowserContainer = iAppTab.TabHandler.Handler.CreateContainer().WithClass("full-height");
            iBrowserContainer.Visible = false;
            iContainer.Add(iBrowserContainer);

            iContentBrowser = new ContentBrowser(
                iAppTab, 
                iBrowserContainer, 
                iWatchableCurrentRoom, 
                iPersistence,
                aNoDataText,
                aSearcher,
                true, 
                aPlaylists,
                aFavouritesManager);
            iContentBrowser.SetServer(iMediaEndpoint);
            // Seeds the browser with an empty snapshot titled "Search Results" before any result
            // is opened.
            iContentBrowser.NavigateWithSnapshotProvider(new SnapshotProviderEmpty(), "Search Results", true);

            // The root view gets a NoSelectionListSelectionManager and a null parent scroller.
            iSearchRootView = new SearchRootView(
                iAppTab,
                iWatchableCurrentRoom,
                iContentBrowser,
                iMediaEndpoint,
                new NoSelectionListSelectionManager(),
                aPlaylists,
                iFavouritesManager,
                null);
            iSearchRootView.IsTileView = iIsTileView;
            iContainer.Add(iSearchRootView);
            iSearchRootView.Hide();
            
            iBackAvailableBinding = new Binding<bool>(
                iContentBrowser.BackAvailable,
                (bool backAvailable) => 
                {
                    iBackAvailable = backAvailable;
                    Refresh();
                });

            // The persisted layout overrides the earlier assignment, and iIsTileView is set to
            // match so the settings binding reacts only to an actual change.
            iSearchRootView.IsTileView = iPersistence.WatchableSettings.Value.IsTileView;
            iIsTileView = iPersistence.WatchableSettings.Value.IsTileView;
            iWatchableSettingsBinding = new Binding<IMusicViewSettings>(
                iPersistence.WatchableSettings,
                (IMusicViewSettings settings) => 
                {
                    // Only a change of layout does any work. The root view's classes are flipped,
                    // and then each stored result's Show is called again.
                    if (settings.IsTileView != iIsTileView)
                    {
                        iSearchRootView.IsTileView = settings.IsTileView;
                        iIsTileView = settings.IsTileView;
                        if (iResults != null)
                        {
                            foreach (ISearchViewResults r in iResults)
                            {
                                r.Show();
                            }
                        }
                    }
                });
        }

        public void Hide()
        {
        }
        public void Show()
        {
            iSubHeaderWidget.SetContentBrowser(iContentBrowser);
        }
        /// <summary>
        /// Example: when BackAvailable becomes true, the binding stores it and calls this method,
        /// which hides the root view, shows the browser and refreshes it. A value of false restores
        /// the root view and leaves the browser untouched.
        /// </summary>
        public void Refresh()
        {
            if (!iBackAvailable)
            {
                iSearchRootView.Container.Visible = true;
                iBrowserContainer.Visible = false;
            }
            else
            {
                iSearchRootView.Container.Visible = false;
                iBrowserContainer.Visible = true;
                iContentBrowser.Refresh();
            }
        }

        /// <summary>
        /// Clears stored scroll positions under "Search", then creates one
        /// SearchviewResultsMatchItem per MatchTags entry, in that collection's enumeration order.
        /// Each gets the entry's key and tag, the profile-formatted text and a setter that persists
        /// a chosen tab. An empty MatchTags gives an empty list.
        /// </summary>
        public IList<ISearchViewResults> Search(string aSearchText, Action<ISearchViewResults> aCallback)
        {
            iPersistence.ClearScrollPositions("Search");
            List<ISearchViewResults> results = new List<ISearchViewResults>();
            foreach (KeyValuePair<string, ITag> kvp in iEndpointProfile.MatchTags)
            { 
                results.Add(new SearchviewResultsMatchItem(
                                iAppTab.Network, 
                                iSearchRootView,
                                iMediaEndpoint,
                                iContentBrowser,
                                kvp.Key,
                                kvp.Value,
                                iEndpointProfile.FormatSearch(aSearchText),
                                aCallback,
                                (tab) => iPersistence.SetSearchTab(tab),
                                iCreateSessionActionWidget));
            }

            iResults = results;
            return iResults;
        }

        /// <summary>
        /// Result objects are not disposed here; SearchView disposes them before this session. The
        /// bindings are released before the browser they observe, and both child containers are
        /// removed from the caller's container.
        /// </summary>
        public void Dispose()
        {
            iBackAvailableBinding.Dispose();
            iWatchableSettingsBinding.Dispose();

            iSubHeaderWidget.Unbind();
            iContentBrowser.Dispose();
            
            iContainer.FindAndRemoveChild(iSearchRootView);
            iContainer.FindAndRemoveChild(iBrowserContainer);
        }
    }
}

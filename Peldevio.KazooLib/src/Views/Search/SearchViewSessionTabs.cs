/*
 * A search session that presents each match category as a tab in a tab widget placed in the music
 * subheader. Results are browsed through a tab browser over a dialog-based content browser. The
 * constructor adds a search-view class to the container, hides the subheader's icons, builds the
 * browsers and inserts a hidden tab widget. Show and Hide toggle the tab widget and the browser
 * together. Search creates one match-tab result per tag in the endpoint profile, all sharing the
 * tab widget and tab browser, and Dispose removes the tab widget from the subheader and disposes
 * both browsers.
 */
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;
using System.Collections.Generic;
using Peldevio.KazooLib.Views.Browse;
using System;
using Peldevio.KazooLib.Views.ContentView;
using Peldevio.KazooLib.Views.ContentItemView;

namespace Peldevio.KazooLib.Views.Search
{
    public class SearchViewSessionTabs : ISearchViewSession
    {
        private readonly AppTab iAppTab;
        private readonly IContainerControl iContainer;
        private readonly MusicSubheaderWidget iSubHeaderWidget;
        private readonly IProxyMediaEndpoint iMediaEndpoint;
        private readonly IWatchable<IRoomController> iWatchableCurrentRoom;
        private readonly MusicViewPersistence iPersistence;
        private readonly ISearcher iSearcher;
        private readonly CreateSessionActionWidget iCreateSessionActionWidget;
        private readonly IMediaEndpointProfile iEndpointProfile;

        /// <summary>
        /// Built over the same container and dialog browser as the split-view content. It gets the
        /// "Search" string that Search also uses when clearing scroll positions.
        /// </summary>
        private ContentTabBrowser iContentTabBrowser;
        private DialogBasedContentBrowser iContentBrowser;
        private TabWidget iTabWidget;

        public SearchViewSessionTabs(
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
            bool aAlphamap,
            IPlaylistsController aPlaylists,
            IMediaEndpointFavouritesManager aFavouritesManager)
        {
            iAppTab = aAppTab;
            iContainer = aContainer;
            iMediaEndpoint = aMediaEndpoint;
            iSubHeaderWidget = aSubHeaderWidget;

            iWatchableCurrentRoom = aWatchableCurrentRoom;
            iPersistence = aPersistence;
            iSearcher = aSearcher;

            iCreateSessionActionWidget = aCreateSessionActionWidget;
            iEndpointProfile = aEndpointProfile;

            // The icons stay hidden while this session exists.
            iSubHeaderWidget.IconContainer.Visible = false;
            iContainer.AddClass("search-view");
            iContentBrowser = new DialogBasedContentBrowser(
                aAppTab,
                iContainer,
                aSearcher,
                aWatchableCurrentRoom,
                aPlaylists,
                aFavouritesManager);
            iContentBrowser.SetServer(aMediaEndpoint);

            MusicBrowserSplitViewContent content = new MusicBrowserSplitViewContent(
                iAppTab,
                iMediaEndpoint,
                iSearcher,
                iWatchableCurrentRoom,
                iPersistence,
                aPlaylists,
                iContainer,
                aFavouritesManager);
            iContentTabBrowser = new ContentTabBrowser(
                iAppTab,
                iContentBrowser,
                iMediaEndpoint,
                iContainer,
                iWatchableCurrentRoom,
                iPersistence,
                "Search",
                aNoDataText,
                iSearcher,
                content,
                aAlphamap,
                aPlaylists,
                aFavouritesManager,
                true);

            iTabWidget = new TabWidget(iAppTab.TabHandler);
            iTabWidget.Hide();
            // Inserted at child position 2 of the subheader container and kept hidden until Show.
            iSubHeaderWidget.Container.Insert(iTabWidget, 2);
        }

        /// <summary>
        /// Saves the visible tab's scroll position first, before the tab widget and browser are
        /// hidden.
        /// </summary>
        public void Hide()
        {
            iContentTabBrowser.PreserveVisibleTabScrollPosition();

            iTabWidget.Hide();
            iContentBrowser.Hide();
        }
        public void Show()
        {
            iTabWidget.Show();
            iContentBrowser.Show();
        }
        public void Refresh()
        {
            iContentTabBrowser.RefreshCurrentTab();
        }

        /// <summary>
        /// Unlike the content-directory session, this session does not keep the list; only the
        /// returned list reaches SearchView. Each entry gets the tab widget and tab browser, its
        /// key and tag, the formatted text, the shared callback and a setter that persists a chosen
        /// tab.
        /// </summary>
        public IList<ISearchViewResults> Search(string aSearchText, Action<ISearchViewResults> aCallback)
        {
            iPersistence.ClearScrollPositions("Search");
            List<ISearchViewResults> results = new List<ISearchViewResults>();
            foreach (KeyValuePair<string, ITag> kvp in iEndpointProfile.MatchTags)
            { 
                results.Add(new SearchviewResultsMatchTab(
                                iAppTab.Network,
                                iTabWidget,
                                iMediaEndpoint,
                                iContentTabBrowser,
                                kvp.Key,
                                kvp.Value,
                                iEndpointProfile.FormatSearch(aSearchText), 
                                aCallback, 
                                (tab) => iPersistence.SetSearchTab(tab),
                                iCreateSessionActionWidget));
            }
            return results;
        }
    
        /// <summary>
        /// The tab widget field is set to null after removal, so a repeated call skips that step,
        /// while the two browsers are disposed again each time.
        /// </summary>
        public void Dispose()
        {
            if (iContentBrowser != null)
            {
                iContentBrowser.Dispose();
            }
            if (iTabWidget != null)
            {
                iSubHeaderWidget.Container.FindAndRemoveChild(iTabWidget);
                iTabWidget = null;
            }
            if (iContentTabBrowser != null)
            {
                iContentTabBrowser.Dispose();
            }
        }
    }
}

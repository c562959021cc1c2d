/*
 * Builds one browsing tab per key inside a shared container and switches between them, creating a
 * tab's views the first time NavigateTab sees its key and only refreshing them afterwards.
 * "Albums", "Tracks" and, in search view, "Playlists" get a single scrolling tile or list layout.
 * Every other key gets a split view whose left-hand list selection loads a right-hand pane through
 * a media endpoint session. Three dictionaries keyed by tab key hold each tab's root control, its
 * view holders and its index map, and HideTabsExcept keeps only one tab and its index map visible.
 * Scroll positions and selected indices are saved in persistence under keys built from the
 * settings prefix and the tab key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using CyreTro.Org;
using CyreTro.Os;
using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;
using ListItemMediaView = Peldevio.KazooLib.Views.ContentItemView.ListItemMediaView;
using Peldevio.KazooLib.Lib.ContentData;
using Peldevio.KazooLib.Views.ControlProviders;
using Peldevio.KazooLib.Widgets;
using Peldevio.KazooLib.Views.CommonView;
using Peldevio.KazooLib.Views.MediaView.ContentView;
using Peldevio.KazooLib.Views.ContentItemView;
using Peldevio.KazooLib.Views;
using Peldevio.KazooLib.Views.ContentView;

namespace Peldevio.KazooLib.Lib {
    public class ContentTabBrowser : IDisposable {
        /// <summary>
        /// When the alphamap is on, this is added to the splitter width, so the split view is
        /// created 245 + 40 = 285 wide instead of 245.
        /// </summary>
        private const uint kAlphaMapWidth = 40;
        private const uint kSplitterWidth = 245;
        public const int kDefaultTileViewWidthOffset = 50;
        private readonly TabHandlers iHandlers;
        private readonly IContentBrowser iMediaBrowser;
        private readonly AppTab iAppTab;
        private readonly IProxyMediaEndpoint iProxyMediaEndpoint;
        private readonly ISearcher iSearcher;
        private readonly bool iAlphamap;
        private readonly IPlaylistsController iPlaylists;
        private readonly IMediaEndpointFavouritesManager iFavouritesManager;
        /// <summary>
        /// Filled by NavigateTab only after CreateTabView returns, so a key can appear in iTabViews
        /// before it appears here.
        /// </summary>
        private Dictionary<string, IBasicControl> iTabControls;
        /// <summary>
        /// For split views, index 0 is the left list and index 1, when present, is the right-hand
        /// pane; the code that replaces the right pane depends on this layout.
        /// </summary>
        private Dictionary<string, IEnumerable<ViewHolder>> iTabViews;
        /// <summary>
        /// Holds the latest map made by the factory from CreateIndexMap, and is replaced whenever
        /// that factory builds a new map for the same key.
        /// </summary>
        private Dictionary<string, JIndexMap> iIndexMaps;
        /// <summary>
        /// Stays null until NavigateTab gets non-null data, so until then RefreshCurrentTab does
        /// nothing.
        /// </summary>
        private string iCurrentKey;
        private IContainerControl iContainer;
        private IWatchable<IRoomController> iWatchableCurrentRoom;
        private string iTabSettingsPrefix;
        private readonly DisposeHandler iDisposeHandler;
        /// <summary>
        /// Default empty-list text; NoDataText swaps it for favourites-specific wording in "My
        /// Tidal" and "My Qobuz".
        /// </summary>
        private readonly string iNoDataText;
        private readonly ISplitViewContent iRightHandPane;
        private MusicViewPersistence iPersistence;
        private Views.ContentView.MediaDatumDialog iMediaDatumDialog;
        /// <summary>
        /// One session widget per split-view key, made and added to the right pane the first time
        /// CreateSplitView sees that key, then looked up by LoadRightHandPane.
        /// </summary>
        Dictionary<string, CreateSessionActionWidget> iRightHandCreateSessionWidgets;
        /// <summary>
        /// Keyed either by tab key (right-pane sessions) or by the "{prefix}.SplitView.{key}"
        /// string (second-level list sessions), so one tab can hold both at once.
        /// </summary>
        private Dictionary<string, IMediaEndpointSession> iSessions;
        /// <summary>
        /// Only in search view does "Playlists" get a tile layout; otherwise it falls through to a
        /// split view.
        /// </summary>
        private bool iIsSearchView;

        public ContentTabBrowser(AppTab aAppTab, IContentBrowser aMediaBrowser, IProxyMediaEndpoint aProxyMediaEndpoint, IContainerControl aContainer, IWatchable<IRoomController> aWatchableCurrentRoom, MusicViewPersistence aPersistence, string aTabSettingsPrefix, string aNoDataText, ISearcher aSearcher, ISplitViewContent aRightHandPane, bool aAlphamap, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager, bool aIsSearchView)
        {
            iDisposeHandler = new DisposeHandler();
            iAppTab = aAppTab;
            iHandlers = aAppTab.TabHandler;
            iProxyMediaEndpoint = aProxyMediaEndpoint;
            iContainer = aContainer;
            iWatchableCurrentRoom = aWatchableCurrentRoom;
            iPersistence = aPersistence;
            iTabSettingsPrefix = aTabSettingsPrefix;
            iNoDataText = aNoDataText;
            iSearcher = aSearcher;
            iAlphamap = aAlphamap;
            iPlaylists = aPlaylists;
            iFavouritesManager = aFavouritesManager;

            // Swaps the styling class for this browser's own; Dispose removes "contenttabbrowser"
            // again.
            iContainer.RemoveClass("contentbrowser");
            iContainer.AddClass("contenttabbrowser");

            iMediaBrowser = aMediaBrowser;
            iTabControls = new Dictionary<string, IBasicControl>();
            iTabViews = new Dictionary<string, IEnumerable<ViewHolder>>();
            iIndexMaps = new Dictionary<string, JIndexMap>();
            iRightHandCreateSessionWidgets = new Dictionary<string, CreateSessionActionWidget>();
            iSessions = new Dictionary<string, IMediaEndpointSession>();

            iRightHandPane = aRightHandPane;
            iIsSearchView = aIsSearchView;
        }

        /// <summary>
        /// Requires the current key to already have registered views; otherwise the call is
        /// ignored.
        /// </summary>
        public void RefreshCurrentTab()
        {
            if (iCurrentKey != null
                && iTabViews.ContainsKey(iCurrentKey))
            {
                RefreshTab(iCurrentKey);
            }
        }

        /// <summary>
        /// Needs both the root control and the view list for the key; a key missing from either is
        /// ignored. It makes the tab visible, refreshes every view holder (left list and right pane
        /// alike), then the index map.
        /// </summary>
        public void RefreshTab(string aKey)
        {
            if (iTabControls.ContainsKey(aKey)
                && iTabViews.ContainsKey(aKey))
            {
                HideTabsExcept(iTabControls[aKey]);

                foreach (var holder in iTabViews[aKey])
                {
                    holder.View.Refresh();
                }

                if (iIndexMaps.ContainsKey(aKey))
                {
                    iIndexMaps[aKey].Refresh();
                }
            }
        }

        /// <summary>
        /// Null data is ignored and the current key is left unchanged. For a key that already
        /// exists, the new data provider is not used; the existing views are only refreshed.
        /// </summary>
        public void NavigateTab(string aKey, ISnapshotProvider<IMediaDatum> aData)
        {
            if (aData != null)
            {
                if (iTabControls.ContainsKey(aKey))
                {
                    RefreshTab(aKey);
                }
                else
                {
                    // CreateTabView registers the key in iTabViews before returning, which is what
                    // lets the First() call below find a holder.
                    IBasicControl tab = CreateTabView(aKey, aData);
                    iContainer.Add(tab);

                    // Registered before HideTabsExcept so that the loop there sees the new tab and
                    // hides every other one.
                    iTabControls.Add(aKey, tab);
                    HideTabsExcept(tab);
                    // Only the first holder is refreshed; for split views that is the left list,
                    // and the right pane is loaded later through the list's bind callback.
                    iTabViews[aKey].First().View.Refresh();
                }

                iCurrentKey = aKey;
            }
        }

        /// <summary>
        /// The create callback adds the new map to aContainer before removing any earlier map for
        /// the same key, then records it. The release callback forgets the key and removes the map.
        /// Each tab gets its own factory, but a split view's second-level list reuses the outer
        /// list's factory, so its map replaces the outer one under the same key.
        /// </summary>
        private IIndexMapFactory CreateIndexMap(string aKey, IContainerControl aContainer)
        {
            return new LambdaIndexMapFactory(alpha =>
            {
                var map = iHandlers.HandlerOhJ.CreateIndexMap(new JIndexMapOptions
                {
                    Elements = "#ABCDEFGHIJKLMNOPQRSTUVWXYZ+",
                    Index = alpha,
                    FontSizeFiddle = 0.7
                });

                aContainer.Add(map);

                JIndexMap previousMap;
                if (iIndexMaps.TryGetValue(aKey, out previousMap))
                {
                    Helper.FindAndRemoveChild(aContainer, previousMap);
                }

                iIndexMaps[aKey] = map;

                return map;
            }, map =>
            {
                iIndexMaps.Remove(aKey);
                Helper.FindAndRemoveChild(aContainer, map);
            });
        }

        /// <summary>
        /// Example: prefix "Music" and key "Albums" give the settings key "Music.Albums", which is
        /// used for both reading and saving the scroll position.
        /// </summary>
        private IBasicControl CreateTabView(string aKey, ISnapshotProvider<IMediaDatum> aIndexData)
        {
            string settingsKey = $"{iTabSettingsPrefix}.{aKey}";
            int scrollPosition = iPersistence.WatchableSettings.Value.GetScrollPosition(settingsKey);

            List<ViewHolder> views = new List<ViewHolder>();
            IIndexMapFactory indexMapFactory = null;

            Do.Assert(iProxyMediaEndpoint.SupportsList());

            if (aKey == "Albums")
            {
                IContainerControl container = iHandlers.Handler.CreateContainer().WithClass("full-height view-tile-full");

                if (iAlphamap)
                {
                    container.AddClass("alphamap-outercontainer");
                    // The index map goes into the shared outer container rather than the tab's own
                    // container, which is why HideTabsExcept toggles map visibility separately.
                    indexMapFactory = CreateIndexMap(aKey, iContainer);
                }

                JScroller scroller = iHandlers.HandlerOhJ.CreateScroller(new JScrollerOptions());

                // The scroll position is saved both on the scroller's ScrollEnd event and through
                // the layout's own position callback.
                scroller.ScrollEnd += (s, e) => iPersistence.SetScrollPosition(settingsKey, e.Position);

                var albumViewProvider = new MediaDatumControlProvider<AlbumTileViewWithAlbumDialog>(
                    aIndex => new AlbumTileViewWithAlbumDialog(iAppTab, iMediaBrowser, iWatchableCurrentRoom, null));

                ViewTileLayoutDatum<AlbumTileViewWithAlbumDialog> indexView =
                    new ViewTileLayoutDatum<AlbumTileViewWithAlbumDialog>(iAppTab, scroller, aIndexData, 
                        albumViewProvider, scrollPosition, pos => iPersistence.SetScrollPosition(settingsKey, pos), indexMapFactory, 
                        0, kDefaultTileViewWidthOffset, iNoDataText);
                
                views.Add(new ViewHolder(indexView, scroller));
                // Registered before Bind and before NavigateTab adds the tab, so the first refresh
                // there finds this holder.
                iTabViews.Add(aKey, views);
                scroller.Add(indexView);
                container.Add(scroller);

                indexView.Bind();

                return container;
            }
            else if ((aKey == "Playlists") && iIsSearchView)
            {
                IContainerControl container = iHandlers.Handler.CreateContainer().WithClass("full-height view-tile-full");

                if (iAlphamap)
                {
                    container.AddClass("alphamap-outercontainer");
                    indexMapFactory = CreateIndexMap(aKey, iContainer);
                }

                JScroller scroller = iHandlers.HandlerOhJ.CreateScroller(new JScrollerOptions());

                // Same structure as the Albums branch, but with playlist tiles.
                scroller.ScrollEnd += (s, e) => iPersistence.SetScrollPosition(settingsKey, e.Position);

                var playlistViewProvider = new MediaDatumControlProvider<PlaylistTileViewWithPlaylistDialog>(
                    aIndex => new PlaylistTileViewWithPlaylistDialog(iAppTab, iMediaBrowser, iWatchableCurrentRoom, null));

                ViewTileLayoutDatum<PlaylistTileViewWithPlaylistDialog> indexView =
                    new ViewTileLayoutDatum<PlaylistTileViewWithPlaylistDialog>(iAppTab, scroller, aIndexData, playlistViewProvider,
                        scrollPosition, pos => iPersistence.SetScrollPosition(settingsKey, pos), indexMapFactory, 0, kDefaultTileViewWidthOffset, iNoDataText);

                views.Add(new ViewHolder(indexView, scroller));
                iTabViews.Add(aKey, views);
                scroller.Add(indexView);
                container.Add(scroller);

                indexView.Bind();

                return container;
            }
            else if (aKey == "Tracks")
            {
                IContainerControl container = iHandlers.Handler.CreateContainer().WithClass("full-height view-list-full");

                if (iAlphamap)
                {
                    container.AddClass("alphamap-outercontainer");
                    indexMapFactory = CreateIndexMap(aKey, iContainer);
                }

                JScroller scroller = iHandlers.HandlerOhJ.CreateScroller(new JScrollerOptions());
                scroller.ScrollEnd += (s, e) => iPersistence.SetScrollPosition(settingsKey, e.Position);

                // Single-item selection; ShowMetadata is passed as the callback that toggles the
                // metadata dialog for a datum.
                DatumListItemControlProvider itemControlProvider = new DatumListItemControlProvider(iAppTab, iWatchableCurrentRoom, 
                    true, false, true, iMediaBrowser, iSearcher, iProxyMediaEndpoint, ShowMetadata, new SingleItemListSelectionManager(), 
                    iPlaylists, iFavouritesManager, scroller);

                ViewListLayoutDatum<DatumListWidget> indexWidget = new ViewListLayoutDatum<DatumListWidget>(iAppTab, scroller, aIndexData, itemControlProvider,
                    false, false, scrollPosition, pos => iPersistence.SetScrollPosition(settingsKey, pos), indexMapFactory, 0, iNoDataText);
                views.Add(new ViewHolder(indexWidget, scroller));
                iTabViews.Add(aKey, views);
                scroller.Add(indexWidget);
                indexWidget.Bind();
                container.Add(scroller);

                return container;
            }
            else
            {
                // Only these two keys get the two-level left pane, in which "Favourite Artists"
                // opens a second list.
                bool multiLevel = aKey == "My Tidal" || aKey == "My Qobuz";

                return CreateSplitView(aKey, aIndexData, settingsKey, multiLevel);
            }
        }

        /// <summary>
        /// Only for "My Tidal" and "My Qobuz" is the text chosen by the datum's container title.
        /// For example, the title "Favourite Albums" under "My Qobuz" gives the album-favourites
        /// message. Other titles and keys get iNoDataText.
        /// </summary>
        private string NoDataText(string aTabKey, IMediaDatum aDatum)
        {
            string noDataText = iNoDataText;
            if (aTabKey == "My Tidal" || aTabKey == "My Qobuz")
            {
                var aAppTabTitle = aDatum[iAppTab.Network.TagManager.Container.Title].Value;
                switch (aAppTabTitle)
                {
                    case "Favourite Albums":
                        noDataText = "You don't have any favourite albums<br><br>To add albums as favourites click the star next to the album name";
                        break;
                    case "Favourite Artists":
                        noDataText = "You don't have any favourite artists<br><br>To add artists as favourites click the star next to the artist name";
                        break;
                    case "Favourite Playlists":
                        noDataText = "You don't have any favourite playlists<br><br>To add playlists as favourites click the star next to the playlist name";
                        break;
                    case "Favourite Tracks":
                        noDataText = "You don't have any favourite tracks<br><br>To add tracks as favourites click the star next to the track name";
                        break;
                }
            }
            return noDataText;
        }
        private IContainerControl CreateSplitView(string aKey, ISnapshotProvider<IMediaDatum> aIndexData, string aSettingsKey, bool aMultiLevel)
        {
            // Example: prefix "Music" and key "Artists" give "Music.SplitView.Artists". It is
            // passed to the right pane as its settings key and names the second-level session in
            // iSessions.
            string settingsKeySplitView = $"{iTabSettingsPrefix}.SplitView.{aKey}";

            var views = new List<ViewHolder>();
            IIndexMapFactory indexMapFactory = null;

            int scrollPosition = iPersistence.WatchableSettings.Value.GetScrollPosition(aSettingsKey);
            // True only in multi-level tabs and only for datums titled "Favourite Artists". Such a
            // datum opens a second list in the left pane instead of loading the right pane
            // directly.
            Func<IMediaDatum, bool> isLevel2Adorned = aDatum => aMultiLevel && aDatum[iAppTab.Network.TagManager.Container.Title].Value == "Favourite Artists";

            var container = iHandlers.Handler.CreateContainer().WithClass("full-height");
            var splitView = new SplitView(iHandlers, iAlphamap ? kSplitterWidth + kAlphaMapWidth : kSplitterWidth);

            // A local captured by the bind callback, so the same no-data widget is reused and
            // removed across repeated callbacks for this split view.
            NoDataWidget iNoDataWidget = null;

            // If the split view is built again for a key already seen, no second widget is made
            // and LoadRightHandPane keeps using the first one.
            if (iRightHandCreateSessionWidgets.ContainsKey(aKey) == false)
            {
                iRightHandCreateSessionWidgets[aKey] = new CreateSessionActionWidget(iAppTab, iProxyMediaEndpoint, null);
                splitView.Right.Add(iRightHandCreateSessionWidgets[aKey]);
            }

            if (iAlphamap)
            {
                // For split views the map lives in the left pane, not in the shared outer
                // container.
                indexMapFactory = CreateIndexMap(aKey, splitView.Left);
                splitView.Left.AddClass("alphamap-outercontainer");
            }

            container.Add(splitView);

            // Declared before the provider so that the provider's selection lambda can capture it;
            // the lambda is only evaluated after the assignment below.
            ViewListLayoutDatum<ListItemMediaView> indexView = null;

            var dataProvider = new ListItemMediaControlProvider(iAppTab, i => i == indexView.SelectedIndex, false, isLevel2Adorned, new NoSelectionListSelectionManager(), iPlaylists, iProxyMediaEndpoint);
            JScroller scroller = iHandlers.HandlerOhJ.CreateScroller(new JScrollerOptions());
            scroller.ScrollEnd += (s, e) => iPersistence.SetScrollPosition(aSettingsKey, e.Position);
            indexView = new ViewListLayoutDatum<ListItemMediaView>(iAppTab, scroller, aIndexData, dataProvider, true, true, scrollPosition, 
                aScrollPosition => iPersistence.SetScrollPosition(aSettingsKey, aScrollPosition), indexMapFactory, 0, iNoDataText);

            scroller.Add(indexView);

            // State for the second-level list, captured by the closures below; it stays null in
            // single-level tabs.
            JScroller scrollerLevel2 = null;
            CancellationTokenSource cancelTokenLevel2 = null;

            IContainerControl leftHandContainer = null;
            JButton backButtonButton = null;
            ILabelControl backButtonTitle = null;
            IContainerControl backButtonContainer = null;
            IContainerControl innerListContainer = null;

            // Starts as a no-op, so list clicks before the first bind callback do nothing. Each
            // bind callback replaces it with a closure tied to that callback's cancellation token.
            Action<int, IMediaDatum, bool, bool, ViewListLayoutDatum<ListItemMediaView>> itemClick =
                delegate { };
            // Set only in the index-restoring branch when the snapshot has rows. The back button
            // uses it to reselect the outer list's first item.
            Action selectFirstItemInOuterList = null;

            // Multi-level layout: a hidden back-button row above an inner container that holds the
            // outer list's scroller.
            if (aMultiLevel)
            {
                leftHandContainer = iAppTab.TabHandler.Handler.CreateContainer().WithClass("full-height");

                backButtonContainer = iAppTab.TabHandler.Handler.CreateContainer().WithClass("back-button");
                backButtonButton = iAppTab.TabHandler.HandlerOhJ.CreateButton(string.Empty).WithClass("common-link icon-Box-Left");
                backButtonContainer.Add(backButtonButton);
                backButtonTitle = iAppTab.TabHandler.Handler.CreateLabel(string.Empty).WithClass("common-link");
                backButtonContainer.Add(backButtonTitle);
                backButtonContainer.Visible = false;

                leftHandContainer.Add(backButtonContainer);

                innerListContainer = iAppTab.TabHandler.Handler.CreateContainer().WithClass("full-height");
                leftHandContainer.Add(innerListContainer);

                innerListContainer.Add(scroller);

                // Returns from the second level: it hides the inner list and back row, shows the
                // outer list again, disposes the second-level session, selects the first outer
                // item (which reloads the right pane) and restores the full-height class removed
                // on entry.
                backButtonContainer.Click += (s, e) =>
                {
                    scrollerLevel2.Visible = false;
                    backButtonContainer.Visible = false;
                    leftHandContainer.RemoveClass("has-back-button");
                    scroller.Visible = true;
                    if (iSessions.ContainsKey(settingsKeySplitView))
                    {
                        iSessions[settingsKeySplitView].Dispose();
                        iSessions.Remove(settingsKeySplitView);
                    }

                    if (selectFirstItemInOuterList != null)
                    {
                        selectFirstItemInOuterList();
                    }

                    innerListContainer.AddClass("full-height");
                };

                splitView.Left.Add(leftHandContainer);
            }
            else
            {
                splitView.Left.Add(scroller);
            }

            // With the playlists endpoint, the selection after a rebind follows the last clicked
            // datum by Id rather than by stored index.
            bool trackLastSelectedDatum = iProxyMediaEndpoint == iPlaylists.Endpoint;
            IMediaDatum lastSelectedDatum = null;

            indexView.Bind((aSnapshot, aCancellationToken) =>
            {
                itemClick = (aIdx, aDatum, aSetIndex, aResetView, aList) =>
                {
                    // Recorded before the cancellation check, so even a click on a stale binding
                    // updates the datum used for Id tracking.
                    lastSelectedDatum = aDatum;
                    if (aCancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // User clicks and fallbacks pass true and save the index. Restoring the saved
                    // index passes false, so the restore does not write the value back.
                    if (aSetIndex)
                    {
                        iPersistence.SetSelectedIndex(aSettingsKey, aIdx);
                    }

                    aList.SelectedIndex = aIdx;

                    // Favourite Artists: a session is opened and a second list is shown in the
                    // left pane. Its first row is then clicked automatically, and that click loads
                    // the right pane.
                    if (isLevel2Adorned(aDatum))
                    {
                        iProxyMediaEndpoint.CreateSession("ContentTabBrowser.CreateSplitView", aSession =>
                        {
                            // When WhenNotDisposed returns false, the new session is not kept here
                            // and is disposed at the end of this call instead.
                            if (!iDisposeHandler.WhenNotDisposed(() =>
                            {
                                // Only one second-level session per split view is kept; the
                                // earlier one is disposed before being replaced.
                                if (iSessions.ContainsKey(settingsKeySplitView))
                                {
                                    iSessions[settingsKeySplitView].Dispose();
                                    iSessions.Remove(settingsKeySplitView);
                                }

                                iSessions[settingsKeySplitView] = aSession;

                                var dp = new SnapshotProviderBrowse(aSession, aDatum);

                                scroller.Visible = false;
                                backButtonContainer.Visible = true;
                                leftHandContainer.AddClass("has-back-button");
                                backButtonTitle.Text = aDatum[iAppTab.Network.TagManager.Container.Title].Value;

                                innerListContainer.RemoveClass("full-height");
                                
                                // A previous second-level list has its pending reads cancelled and
                                // its scroller removed before the new one is built.
                                if (scrollerLevel2 != null)
                                {
                                    Do.Assert(cancelTokenLevel2 != null);
                                    cancelTokenLevel2.Cancel();

                                    Helper.FindAndRemoveChild(leftHandContainer, scrollerLevel2);
                                }

                                cancelTokenLevel2 = new CancellationTokenSource();

                                scrollerLevel2 = iHandlers.HandlerOhJ.CreateScroller(new JScrollerOptions());
                                // Declared before its provider so the provider's selection lambda
                                // can capture it.
                                ViewListLayoutDatum<ListItemMediaView> indexViewLevel2 = null;

                                var dataProviderLevel2 = new ListItemMediaControlProvider(iAppTab, i => i == indexViewLevel2.SelectedIndex, false, isLevel2Adorned, new NoSelectionListSelectionManager(), iPlaylists, iProxyMediaEndpoint);
                                // Starts at scroll position 0 with a no-op save, so the second
                                // level's scroll position is not persisted. It also reuses the
                                // outer list's index-map factory.
                                indexViewLevel2 = new ViewListLayoutDatum<ListItemMediaView>(iAppTab, scrollerLevel2, dp, dataProviderLevel2,
                                    true, true, 0, aScrollPosition => { },
                                    indexMapFactory, 0, iNoDataText);
                                scrollerLevel2.Add(indexViewLevel2);

                                indexViewLevel2.Bind((aSnapshot2, aToken) =>
                                {
                                    // Hides the empty inner list and replaces the right pane
                                    // (views index 1) with a no-data view. The view uses the
                                    // favourites-specific text for the outer datum, and the tab is
                                    // re-registered with the updated list.
                                    Action hideEmptyRightHandPane = () =>
                                    {
                                        indexViewLevel2.Visible = false;

                                        if (views.Count > 1)
                                        {
                                            Helper.FindAndRemoveChild(splitView.Right, views[1].Control);
                                            views.RemoveAt(1);
                                        }

                                        var noDataWidget = new NoDataWidget(iAppTab.TabHandler, NoDataText(aKey, aDatum));
                                        var noDataControl = new Views.ContentView.NoDataView(noDataWidget);

                                        ViewHolder viewHolverNullDatum =
                                            new ViewHolder(noDataControl);
                                        views.Add(viewHolverNullDatum);
                                        splitView.Right.Add(viewHolverNullDatum.Control);

                                        iTabViews[aKey] = views;
                                    };

                                    if (aSnapshot2.Total == 0)
                                    {
                                        hideEmptyRightHandPane();

                                        return;
                                    }

                                    indexViewLevel2.Visible = true;

                                    // Reads only row 0, using the token of the newest second-level
                                    // source, which is cancelled if another Favourite Artists
                                    // click replaces this list.
                                    aSnapshot2.Read(0, 1, cancelTokenLevel2.Token, aFragment =>
                                    {
                                        if (aFragment.Data.Count() != 1)
                                        {
                                            hideEmptyRightHandPane();
                                            return;
                                        }

                                        // Selects the first inner item without saving the index or
                                        // resetting the right-hand view.
                                        itemClick(0, aFragment.Data.First(), false, false, indexViewLevel2);
                                    });
                                });

                                dataProviderLevel2.Clicked += (s, e) =>
                                {
                                    itemClick(e.Index, e.Datum, true, true, indexViewLevel2);
                                };

                                leftHandContainer.Add(scrollerLevel2);
                            }))
                            {
                                aSession.Dispose();
                            }
                        });

                        return;
                    }

                    // Programmatic selections leave a playlist that is being edited in the right
                    // pane untouched. User clicks on the outer list clear CurrentEditingView
                    // first, so those do replace it.
                    var willDisplayInCurrentlyEditingPlaylistView = views.Count > 1 && views[1].View == iPlaylists.CurrentEditingView;

                    if (willDisplayInCurrentlyEditingPlaylistView == false)
                    {
                        LoadRightHandPane(aKey, settingsKeySplitView, views, splitView, aIdx, aDatum, aResetView, aCancellationToken);
                    }
                };

                // An empty snapshot hides the whole split view behind one no-data widget. A later
                // non-empty snapshot removes that widget and shows the split view again.
                if (aSnapshot.Total == 0)
                {
                    if (iNoDataWidget == null)
                    {
                        iNoDataWidget = new NoDataWidget(iHandlers, iNoDataText);
                        container.Add(iNoDataWidget);
                    }

                    splitView.Container.Visible = false;
                }
                else
                {
                    if (iNoDataWidget != null)
                    {
                        Helper.FindAndRemoveChild(container, iNoDataWidget);
                        iNoDataWidget = null;
                    }

                    splitView.Container.Visible = true;
                }

                var foundItem = false;

                if (trackLastSelectedDatum && lastSelectedDatum != null)
                {
                    // Reads every row and scans for the last clicked Id. If it is found at
                    // position 3, for example, index 3 is saved and highlighted, but the right
                    // pane is not reloaded. If it is not found, index 0 is saved and the first row
                    // is clicked.
                    aSnapshot.Read(0, aSnapshot.Total, aCancellationToken, fragment =>
                    {
                        int indexOuter = 0;
                        int index = 0;

                        foreach (IMediaDatum datum in fragment.Data)
                        {
                            if (datum.Id == lastSelectedDatum.Id)               
                            {
                                indexOuter = index;
                                foundItem = true;

                                break;
                            }
                            index++;
                        }

                        iPersistence.SetSelectedIndex(aSettingsKey, indexOuter);
                        indexView.SelectedIndex = indexOuter;

                        if (!foundItem && fragment.Data.Count() > 0)
                        {
                            itemClick(0, fragment.Data.First(), true, true, indexView);
                        }
                    });
                }
                else
                {
                    // The saved index is clamped to the last row. For example, a saved 7 with
                    // Total 5 becomes 4.
                    int indexOuter = iPersistence.WatchableSettings.Value.GetSelectedIndex(aSettingsKey);
                    if (aSnapshot.Total > 0)
                    {
                        indexOuter = indexOuter >= aSnapshot.Total ? (int)aSnapshot.Total - 1 : indexOuter;

                        // Reads row 0. If no single datum comes back, it shows the no-data widget
                        // instead of the split view. Otherwise it clicks that row and saves index
                        // 0.
                        selectFirstItemInOuterList = () =>
                            aSnapshot.Read(0, 1, aCancellationToken, delegate (IWatchableFragment<IMediaDatum> aFragment)
                        {
                            if (aFragment.Data.Count() != 1)
                            {
                                if (iNoDataWidget == null)
                                {
                                    iNoDataWidget = new NoDataWidget(iHandlers, iNoDataText);
                                    container.Add(iNoDataWidget);
                                }

                                splitView.Container.Visible = false;
                                return;
                            }

                            itemClick(0, aFragment.Data.First(), true, true, indexView);
                        });

                        // Restores the saved selection without saving it again. If the row cannot
                        // be read as exactly one datum, it falls back to the first item.
                        aSnapshot.Read(
                                        (uint)indexOuter,
                                        1,
                                        aCancellationToken,
                                        delegate (IWatchableFragment<IMediaDatum> aFragment)
                                        {
                                            if (aFragment.Data.Count() != 1)
                                            {
                                                selectFirstItemInOuterList();
                                                return;
                                            }

                                            itemClick(indexOuter, aFragment.Data.First(), false, false, indexView);
                                        }
                                       );
                    }
                }
            });

            // The left list is added as views[0] only after Bind, so any right pane added by a
            // callback during Bind would come before it in this list.
            views.Add(new ViewHolder(indexView));
            iTabViews[aKey] = views;

            // A user click leaves playlist editing when the right pane holds the editing view, so
            // itemClick's check then lets the pane be replaced.
            dataProvider.Clicked += (s, e) =>
            {
                var movingFromPlaylistToMySomethingElse = views.Count > 1 && views[1].View == iPlaylists.CurrentEditingView;

                if (movingFromPlaylistToMySomethingElse)
                {
                    iPlaylists.CurrentEditingView = null;
                }

                itemClick(e.Index, e.Datum, true, true, indexView);
            };

            return container;
        }

        /// <summary>
        /// Acts as a toggle: while a dialog is open, any call just closes it, even for a different
        /// datum. The next call opens a new one.
        /// </summary>
        private void ShowMetadata(IMediaDatum aMediaDatum)
        {
            if (iMediaDatumDialog != null)
            {
                iMediaDatumDialog.Dispose();
                iMediaDatumDialog = null;
            }
            else
            {
                iMediaDatumDialog = new Views.ContentView.MediaDatumDialog(iAppTab, iContainer, aMediaDatum, null);
            }
        }

        /// <summary>
        /// The parent tag follows the tab key: "Classical" uses Composer, "Genres" uses Genre and
        /// "Artists" uses Artist. In "My Tidal" and "My Qobuz", artist-typed datums also get
        /// Artist. Other cases pass null.
        /// </summary>
        private void LoadRightHandPane(string aTabKey, string aSettingsKey, IList<ViewHolder> aViews, SplitView aSplitView, int aIndex, IMediaDatum aMediaDatum, bool aResetView, CancellationToken aCancellationToken)
        {
            ITag parentTag = null;
            switch (aTabKey)
            {
                case "Classical": parentTag = iAppTab.Network.TagManager.Audio.Composer; break;
                case "Genres": parentTag = iAppTab.Network.TagManager.Audio.Genre; break;
                case "Artists": parentTag = iAppTab.Network.TagManager.Audio.Artist; break;
            }

            if (aTabKey == "My Tidal" || aTabKey == "My Qobuz")
            {
                if (aMediaDatum.Type.FirstOrDefault() == iAppTab.Network.TagManager.Audio.Artist)
                {
                    parentTag = iAppTab.Network.TagManager.Audio.Artist;
                }
            }

            // The right pane is loaded only for datums that carry a container title tag.
            if (aMediaDatum[iAppTab.Network.TagManager.Container.Title] != null)
            {
                // Relies on CreateSplitView having registered a widget for this key.
                CreateSessionActionWidget actionWidget = iRightHandCreateSessionWidgets[aTabKey];
                actionWidget.Create("ContentTabBrowser.LoadRightHandPane", session =>
                {
                    iDisposeHandler.WhenNotDisposed(delegate
                    {
                        // The previous right-pane session for the tab is disposed here and then
                        // overwritten on the next line.
                        if (iSessions.ContainsKey(aTabKey))
                        {
                            iSessions[aTabKey].Dispose();
                        }

                        iSessions[aTabKey] = session;

                        // Removes the old right pane at index 1 so the new one takes its place,
                        // keeping the left list at index 0.
                        if (aViews.Count > 1)
                        {
                            Helper.FindAndRemoveChild(aSplitView.Right, aViews[1].Control);
                            aViews.RemoveAt(1);
                        }

                        // Receives the split-view settings key, the bind callback's cancellation
                        // token, the reset flag and the no-data text chosen for this datum.
                        ViewHolder rightHandView = iRightHandPane.CreateView(aMediaDatum, session, iMediaBrowser, parentTag, aSettingsKey, aCancellationToken, ShowMetadata, aResetView, NoDataText(aTabKey, aMediaDatum));

                        aViews.Add(rightHandView);
                        aSplitView.Right.Add(rightHandView.Control);

                        iTabViews[aTabKey] = aViews;

                        // The new pane is refreshed at once rather than waiting for the next
                        // RefreshTab.
                        rightHandView.View.Refresh();
                    });
                });
            }
        }

        /// <summary>
        /// Compares controls by reference. Only keys with a root control are visited, so an index
        /// map whose tab has not been registered yet keeps its current visibility.
        /// </summary>
        private void HideTabsExcept(IBasicControl showTab)
        {
            foreach (var pair in iTabControls)
            {
                var visible = pair.Value == showTab;

                pair.Value.Visible = visible;

                if (iIndexMaps.ContainsKey(pair.Key))
                {
                    iIndexMaps[pair.Key].Visible = visible;
                }
            }
        }

        /// <summary>
        /// For each tab whose root control is visible, every view holder, including a split view's
        /// right pane, is asked to store its scroll position.
        /// </summary>
        public void PreserveVisibleTabScrollPosition()
        {
            foreach (string key in iTabControls.Keys)
            {
                if (iTabViews.ContainsKey(key) &&
                    iTabControls[key].Visible)
                {
                    foreach (ViewHolder holder in iTabViews[key])
                    {
                        holder.View.PreserveScrollPositionBeforeHide();
                    }
                }
            }
        }

        public void Dispose()
        {
            // The dispose handler is disposed first, before the dialog and sessions are released.
            iDisposeHandler.Dispose();

            if (iMediaDatumDialog != null)
            {
                iMediaDatumDialog.Dispose();
                iMediaDatumDialog = null;
            }

            // Covers both right-pane sessions and second-level list sessions, since both are kept
            // in this dictionary.
            foreach (var session in iSessions)
            {
                session.Value.Dispose();
            }

            // Clears the shared container, which also holds index maps added by Albums, Playlists
            // and Tracks tabs.
            iContainer.Clear();
            iContainer.RemoveClass("contenttabbrowser");
        }

    }
}

/*
 * Drives a navigable browser over one media endpoint's content inside a container control. It
 * keeps a list of visited views (iHistory) with a 1-based current index, builds one on-screen view
 * per navigation (album, playlist, tile grid or list), and publishes back availability, home
 * state, view-change availability and title as watchables. Every navigation needs a media session:
 * when there is none, a session-creation widget is added and the navigation resumes in its
 * callback. History is saved through MusicViewPersistence, and LoadHistory replays a saved history
 * by finding each next entry's title among the children of the current datum. SetServer must
 * supply an endpoint before navigating, because most paths read its Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.MediaServer;
using CyreTro.Av.Song;
using CyreTro.Http;
using CyreTro.MediaServer.Search;
using CyreTro.MediaServer.Browse;

using Peldevio.KazooLib.Website;
using Peldevio.KazooLib.Widgets;
using Peldevio.KazooLib.Views;
using Peldevio.KazooLib.Views.ContentView;
using Peldevio.KazooLib.Views.MediaView.ContentView;
using Peldevio.KazooLib.Views.ContentItemView;
using Peldevio.KazooLib.Views.ControlProviders;
using Peldevio.KazooLib.Lib.ContentData;
using Peldevio.KazooLib.Services;

namespace Peldevio.KazooLib.Lib
{
    /// <summary>
    /// After a forward navigation iCurrentIndex equals iHistory.Count, so the entry on screen is
    /// iHistory[iCurrentIndex - 1]; an index of 0 means nothing has been navigated yet.
    /// </summary>
    public class ContentBrowser : IContentBrowser, IDisposable
    {
        /// <summary>
        /// Callbacks that arrive later (session creation, the history timer) are wrapped in
        /// WhenNotDisposed, so they do nothing once Dispose has run.
        /// </summary>
        private readonly DisposeHandler iDisposeHandler;

        /// <summary>
        /// Passed to the tile layout as its tile width offset.
        /// </summary>
        public const int kDefaultTileWidthOffset = 50;

        private readonly ITopologyNetwork iNetwork;
        private readonly TabHandlers iHandlers;
        private readonly AppTab iAppTab;

        private readonly IContainerControl iContainer;
        /// <summary>
        /// Handed to every view and control provider that CreateView builds.
        /// </summary>
        private readonly IWatchable<IRoomController> iWatchableCurrentRoom;

        /// <summary>
        /// The four watchables are created on the handler's watchable thread, exposed read-only
        /// through the properties below and disposed in Dispose.
        /// </summary>
        private readonly Watchable<bool> iBackAvailable;
        private readonly Watchable<bool> iIsHome;
        private readonly Watchable<bool> iViewChangeAvailable;
        private readonly Watchable<string> iTitle;

        private readonly ISearcher iSearcher;

        /// <summary>
        /// 1-based position of the shown entry in iHistory. Entries after it are dropped by
        /// CleanupPreviousView on the next navigation.
        /// </summary>
        private int iCurrentIndex;
        /// <summary>
        /// Ordered from the root to the deepest visited view. CleanupPreviousView replaces the list
        /// instead of clearing it.
        /// </summary>
        private List<IMediaView> iHistory;

        /// <summary>
        /// When true, container gets the alphamap class and list and tile views receive an index
        /// map factory.
        /// </summary>
        private readonly bool iAlphamap;

        private readonly IPlaylistsController iPlaylists;

        /// <summary>
        /// Created on first navigation through CreateSessionActionWidget. Any session it replaces
        /// is disposed, and it is disposed again in RemoveServer, SetServer and Dispose.
        /// </summary>
        private IMediaEndpointSession iMediaSession;
        private readonly IMediaEndpointFavouritesManager iFavouritesManager;

        /// <summary>
        /// Set by SetServer. Its Id is compared with TuneInService.kServiceId to pick TuneIn
        /// snapshot providers, titles and view-state handling.
        /// </summary>
        private IProxyMediaEndpoint iProxyMediaEndpoint;

        /// <summary>
        /// Holder of the view currently in the container. It stays null when CreateView returns
        /// null for an empty snapshot provider.
        /// </summary>
        private ViewHolder iCurrentView;

        /// <summary>
        /// Delays the history replay in LoadHistory. It is disposed and replaced on every call, so
        /// only the latest replay stays scheduled.
        /// </summary>
        private WatchableTimer iLoadHistoryTimerHack;

        /// <summary>
        /// Reacts to settings changes. iIsTileView caches the last layout seen, so only a real
        /// switch between tile and list rebuilds the view.
        /// </summary>
        private Binding<IMusicViewSettings> iWatchableSettingsBinding;
        private bool iIsTileView;

        /// <summary>
        /// Most recently created session widget, kept so that NavigateBack and GetMediaView can
        /// hide its error.
        /// </summary>
        private CreateSessionActionWidget iCreateSessionWidget;

        /// <summary>
        /// Only one metadata dialog exists at a time; ShowMetadata disposes the old one first.
        /// </summary>
        private MediaDatumDialog iMediaDatumDialog;

        /// <summary>
        /// Alphabet index control currently in the container. The factory from CreateIndexMap
        /// creates it, and ClearCurrentView or the factory's release callback removes it.
        /// </summary>
        private JIndexMap iIndexMap;

        private string iNoDataText;

        private MusicViewPersistence iPersistence;

        /// <summary>
        /// Only sets up state, classes and the settings binding; nothing is shown until SetServer
        /// and then LoadHistory or a Navigate method are called.
        /// </summary>
        public ContentBrowser(AppTab aAppTab, IContainerControl aContainer, IWatchable<IRoomController> aWatchableCurrentRoom, MusicViewPersistence aPersistence, string aNoDataText, ISearcher aSearcher, bool aAlphamap, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager)
        {
            iAppTab = aAppTab;
            iContainer = aContainer as IContainerControl;
            iHandlers = aAppTab.TabHandler;
            iWatchableCurrentRoom = aWatchableCurrentRoom;
            iNetwork = aAppTab.Network;
            iNoDataText = aNoDataText;
            iSearcher = aSearcher;
            iPersistence = aPersistence;
            iAlphamap = aAlphamap;
            iPlaylists = aPlaylists;
            iFavouritesManager = aFavouritesManager;

            iContainer.AddClass("contentbrowser");
            if(iAlphamap)
            {
                iContainer.AddClass("alphamap-outercontainer");
            }

            iCurrentIndex = 0;

            // Starting state: back unavailable, view change allowed, at home, empty title.
            iBackAvailable = new Watchable<bool>(iHandlers.Handler.WatchableThread, "BackAvailable", false);
            iViewChangeAvailable = new Watchable<bool>(iHandlers.Handler.WatchableThread, "ViewChangeAvailable", true);
            iIsHome = new Watchable<bool>(iHandlers.Handler.WatchableThread, "IsHome", true);
            iTitle = new Watchable<string>(iHandlers.Handler.WatchableThread, "Title", string.Empty);
            iHistory = new List<IMediaView>();

            iDisposeHandler = new DisposeHandler();

            // Seeding the cache from the current setting means the binding below rebuilds only
            // when the setting later differs from it.
            iIsTileView = aPersistence.WatchableSettings.Value.IsTileView;
            
            iWatchableSettingsBinding = new Binding<IMusicViewSettings>(aPersistence.WatchableSettings, settings =>
            {
                if(settings.IsTileView != iIsTileView)
                {
                    iIsTileView = settings.IsTileView;

                    // Both the old view and its index map must leave the container before the
                    // other layout is built into it.
                    ClearCurrentView();

                    ISnapshotProvider<IMediaDatum> snapshotProvider = null;

                    IMediaDatum node = null;
                    ViewHolder holder;

                    // Rebuilds the entry at iCurrentIndex - 1, the one on screen. Its stored
                    // snapshot provider is reused when present, otherwise a new browse is made
                    // over its datum. The rebuilt view starts at scroll position 0, and later
                    // scroll changes are written back into that entry and saved.
                    if (iHistory.Count > 0)
                    {
                        IMediaView previousView = iHistory[iCurrentIndex - 1];

                        node = previousView.Datum;

                        snapshotProvider = null;

                        if(previousView.SnapshotProvider != null)
                        {
                            snapshotProvider = previousView.SnapshotProvider;
                        }
                        else
                        {
                            snapshotProvider = new SnapshotProviderBrowse(iMediaSession, node);
                        }

                        holder = CreateView(iContainer, snapshotProvider, node, 0, (aPosition) =>
                        {
                            previousView.ScrollPosition = aPosition;
                            UpdateHistory();
                        });

                        iCurrentView = holder;
                    }
                }
            });
        }

        /// <summary>
        /// Replays a saved history. Each step shows aMediaDatum's level and looks for the next
        /// entry's title among its children. Example with saved [root, Artists, A-Z] and a null
        /// datum: the root entry is added and "Artists" is found among its children; the Artists
        /// entry is added and "A-Z" is found; the last step has no next title, so a real view is
        /// built for A-Z. Intermediate levels only get history entries, not views. An empty history
        /// goes straight to the root.
        /// </summary>
        public void LoadHistory(IEnumerable<IMediaView> aHistory, IMediaDatum aMediaDatum)
        {
            if (aHistory.Any())
            {
                // Drops any replay step still waiting so two timers never race.
                if (iLoadHistoryTimerHack != null)
                {
                    iLoadHistoryTimerHack.Dispose();
                    iLoadHistoryTimerHack = null;
                }

                iLoadHistoryTimerHack = new WatchableTimer(iAppTab.Network, () => {

                    // When the timer fires without an endpoint, that replay step is skipped with
                    // no error handling.
                    if(iProxyMediaEndpoint != null)
                    {
                        iDisposeHandler.WhenNotDisposed(() => {
                            IMediaView firstView = aHistory.First();
                            string nextHistoryTitle = string.Empty;

                            // The title to find is that of the second entry; it stays empty for
                            // the last entry, which makes NavigateToHistory build the view instead
                            // of searching.
                            if (aHistory.Count() > 1)
                            {
                                nextHistoryTitle = aHistory.ElementAt(1).Title;
                            }

                            NavigateToHistory(aMediaDatum, nextHistoryTitle, firstView.ScrollPosition, (aNextMediaDatum) =>
                            {
                                // Recurses with the rest of the history and the child datum that
                                // matched, so each recursion is one level deeper.
                                if (aHistory.Count() > 1)
                                {
                                    LoadHistory(aHistory.Skip(1), aNextMediaDatum);
                                }
                            }, () =>
                            {
                                // need to show root
                                NavigateToMedia(null, null, 0);
                            });
                        });
                    }
                });

                // The replay runs from the timer, not inline, so it starts only after this call
                // returns.
                iLoadHistoryTimerHack.FireIn(10);
            }
            else
            {
                NavigateToMedia(null, null, 0);
            }
        }

        /// <summary>
        /// Does nothing when no view is shown, for example after an empty snapshot provider.
        /// </summary>
        public void Refresh()
        {
            if(iCurrentView != null)
            {
                iCurrentView.View.Refresh();
            }
        }

        /// <summary>
        /// Removes the view's control and the index map from the container and forgets them. The
        /// history and the watchables stay as they are.
        /// </summary>
        private void ClearCurrentView()
        {
            if (iCurrentView != null)
            {
                Helper.FindAndRemoveChild(iContainer, iCurrentView.Control);
                iCurrentView = null;
            }

            if(iIndexMap != null)
            {
                Helper.FindAndRemoveChild(iContainer, iIndexMap);
                iIndexMap = null;
            }
        }

        /// <summary>
        /// Forgets the endpoint, removes the view, empties the history and disposes the session;
        /// iCurrentIndex and the watchables keep their values.
        /// </summary>
        public void RemoveServer()
        {
            if (iProxyMediaEndpoint != null)
            {
                iProxyMediaEndpoint = null;
            }

            ClearCurrentView();

            iHistory.Clear();

            if(iMediaSession != null)
            {
                iMediaSession.Dispose();
                iMediaSession = null;
            }
        }

        /// <summary>
        /// A null endpoint means RemoveServer. Otherwise the history resets to empty at index 0 and
        /// the session is disposed, so the next navigation opens a new session for this endpoint.
        /// The current view stays until that navigation replaces it.
        /// </summary>
        public void SetServer(IProxyMediaEndpoint aProxyMediaEndpoint)
        {
            if (aProxyMediaEndpoint == null)
            {
                RemoveServer();
                return;
            }

            iProxyMediaEndpoint = aProxyMediaEndpoint;

            iHistory.Clear();
            iCurrentIndex = 0;

            iIsHome.Update(true);
            iBackAvailable.Update(false);

            if(iMediaSession != null)
            {
                iMediaSession.Dispose();
                iMediaSession = null;
            }
        }

        /// <summary>
        /// Needs at least two entries and a shown index above 1; otherwise it only turns back
        /// availability off.
        /// </summary>
        public void NavigateBackToRoot()
        {
            if (iHistory.Count > 1 && iCurrentIndex > 1)
            {
                ClearCurrentView();

                // Index 1 makes iHistory[0] the shown entry for the title and home checks in
                // NavigateTo.
                iCurrentIndex = 1;

                IMediaView view = iHistory[0]; 

                NavigateTo(view);
                return;
            }
            iBackAvailable.Update(false);
        }

        /// <summary>
        /// Shows an existing history entry again: its stored snapshot provider is reused, or a new
        /// one is built, and its scroll position is restored. Title and home come from
        /// iHistory[iCurrentIndex - 1]. Example: history [A,B,C] at index 3, NavigateBack sets
        /// index 2; B is shown, back stays on, C is removed and [A,B] is saved.
        /// </summary>
        private void NavigateTo(IMediaView aMediaView)
        {
            ISnapshotProvider<IMediaDatum> snapshotProvider;

            if (aMediaView.SnapshotProvider != null)
            {
                snapshotProvider = aMediaView.SnapshotProvider;
            }
            else
            {
                if (iProxyMediaEndpoint.Id == TuneInService.kServiceId)
                {
                    snapshotProvider = new SnapshotProviderBrowseTuneIn(iAppTab.Network.TagManager, iMediaSession, aMediaView.Datum, ModifyViewState);
                }
                else
                {
                    snapshotProvider = new SnapshotProviderBrowse(iMediaSession, aMediaView.Datum);
                }
            }

            ViewHolder holder = CreateView(iContainer, snapshotProvider, aMediaView.Datum, aMediaView.ScrollPosition, (aPos) =>
            {
                aMediaView.ScrollPosition = aPos;
                UpdateHistory();
            });

            iCurrentView = holder;
            iTitle.Update(iHistory[iCurrentIndex - 1].Title);

            // Back is only switched off here, once the index falls below 2; going back from a
            // deeper level leaves it on.
            if (iCurrentIndex < 2)
            {
                iBackAvailable.Update(false);
            }
            iIsHome.Update(iHistory[iCurrentIndex - 1].IsRoot);

            // Exactly one entry, the last, is removed per call. For the back-to-root case [A,B,C]
            // becomes [A,B] at index 1, and the next CleanupPreviousView trims it to [A].
            iHistory.RemoveAt(iHistory.Count - 1);
            UpdateHistory();
        }

        public void NavigateBack()
        {
            // Same guard as NavigateBackToRoot: at least two entries and a shown index above 1.
            if (iHistory.Count > 1 && iCurrentIndex > 1)
            {
                if (iCreateSessionWidget != null)
                {
                    // Clears any session error left on screen before the previous level is shown.
                    iCreateSessionWidget.HideError();
                }

                ClearCurrentView();

                iCurrentIndex--;

                NavigateTo(iHistory[iCurrentIndex - 1]);
                return;
            }
            iBackAvailable.Update(false);
        }

        /// <summary>
        /// A null datum (the root) gets the given default title; anything else is titled by
        /// Helper.GetTitle.
        /// </summary>
        private string GetTitle(string aDefaultTitle, IMediaDatum aDatum, ITopologyNetwork aNetwork)
        {
            if(aDatum == null)
            {
                return aDefaultTitle;
            }

            return Helper.GetTitle(aNetwork, aDatum);
        }

        /// <summary>
        /// Picks the view for a datum: null for an empty snapshot provider (for TuneIn, after
        /// forcing list layout), ViewAlbum for albums, ViewPlaylist for playlists, and otherwise a
        /// scroller with a BrowseInfoView header above a tile or list layout, depending on
        /// iIsTileView. Album and playlist views disable the tile/list switch. Every view is added
        /// to aContainer before the holder is returned.
        /// </summary>
        private ViewHolder CreateView(IContainerControl aContainer, ISnapshotProvider<IMediaDatum> aSnapshotProvider, IMediaDatum aMediaDatum, int aScrollPosition, Action<int> aScrollPositionChanged, string aDefaultTitle = "")
        {
            if(aSnapshotProvider is SnapshotProviderEmpty)
            {
                if(iProxyMediaEndpoint.Id == KazooLib.Services.TuneInService.kServiceId)
                {
                    // True asks for list layout; see ModifyViewState.
                    ModifyViewState(true);
                }

                return null;
            }

            if(Helper.IsAlbum(iNetwork, aMediaDatum))
            {
                iViewChangeAvailable.Update(false);

                ViewAlbum viewAlbum = new ViewAlbum(iAppTab, this, aMediaDatum, aSnapshotProvider, iWatchableCurrentRoom, null, aMediaDatum, aScrollPosition, iProxyMediaEndpoint, aScrollPositionChanged, iSearcher, (md) => 
                {
                    ShowMetadata(md);
                }, iPlaylists, iFavouritesManager);

                aContainer.Add(viewAlbum);

                return new ViewHolder(viewAlbum);
            }
            
            if(Helper.IsPlaylist(iNetwork, aMediaDatum))
            {
                iViewChangeAvailable.Update(false);

                ViewPlaylist viewPlaylist = new ViewPlaylist(iAppTab, this, aMediaDatum, aSnapshotProvider, iWatchableCurrentRoom, null, aMediaDatum, aScrollPosition, iProxyMediaEndpoint, aScrollPositionChanged, iSearcher, ShowMetadata, iPlaylists, iFavouritesManager);

                aContainer.Add(viewPlaylist);

                return new ViewHolder(viewPlaylist);
            }

            // For TuneIn the flag keeps its previous value, which ModifyViewState may have set to
            // false.
            if(iProxyMediaEndpoint.Id != KazooLib.Services.TuneInService.kServiceId)
            {
                iViewChangeAvailable.Update(true);
            }


            // The root (null datum) asks for art 10 wide, any other level 90; the value is used
            // for both width and height of the header art.
            uint artRequestWidth = (uint)(aMediaDatum == null ? 10 : 90);

            IIndexMapFactory indexmap = null;

            // Without the alphamap the layout gets a null factory.
            if (iAlphamap)
            {
                indexmap = CreateIndexMap(aContainer);
            }

            if(iIsTileView)
            {
                IContainerControl viewTileContainer = iHandlers.Handler.CreateContainer().WithClass("full-height view-tile-full contentbrowser-content");

                JScroller tileScroller = iHandlers.HandlerOhJ.CreateScroller(new JScrollerOptions());
                // Each finished scroll goes to the caller's callback, which writes the position
                // into its history entry and saves it.
                tileScroller.ScrollEnd += (s, e) => { aScrollPositionChanged(e.Position); };

                // Hides the header title and then shows it only while the scroller's vertical
                // position is 22 or more, hiding it again below that.
                iHandlers.Handler.Eval("$('.header-widget-title').hide(); $('#" + tileScroller.Id + "').on('scroll', function(e) { " +
                                        "var pos = $('#" + tileScroller.Id + "').data('ohj').getScrollVerticalPosition();" +
                                        "if(pos < 22  ) { $('." + "header-widget-title" + "').hide(); } else { $('." + "header-widget-title" + "').show(); } });");

                DatumTileControlProvider controlProvider = new DatumTileControlProvider(iAppTab, iWatchableCurrentRoom, this, iProxyMediaEndpoint, new SingleItemListSelectionManager(), iPlaylists, iFavouritesManager, tileScroller, ShowMetadata, null);
                ViewTileLayoutDatum<TileItemMediaView> viewAll = new ViewTileLayoutDatum<TileItemMediaView>(iAppTab, tileScroller, aSnapshotProvider, controlProvider, aScrollPosition, aScrollPositionChanged, indexmap, 112, kDefaultTileWidthOffset, iNoDataText);

                // The info header goes into the same scroller as the tile layout.
                BrowseInfoView viewInfo = new BrowseInfoView(iAppTab, viewAll, iWatchableCurrentRoom, iProxyMediaEndpoint, aMediaDatum, aDefaultTitle, artRequestWidth, artRequestWidth, iPlaylists, false, iFavouritesManager, tileScroller, ShowMetadata);
                tileScroller.Add(viewInfo);

                viewTileContainer.Add(tileScroller);

                aContainer.Add(viewTileContainer);

                // Bind runs last, once scroller, header and outer container are all attached.
                viewAll.Bind();

                return new ViewHolder(viewAll, viewTileContainer);
            }
            else
            {
                IContainerControl viewContainer = iHandlers.Handler.CreateContainer().WithClass("full-height contentbrowser-content");

                JScroller scroller = iHandlers.HandlerOhJ.CreateScroller(new JScrollerOptions());
                // Same scroll reporting and header-title script as the tile branch, bound to this
                // scroller's id.
                scroller.ScrollEnd += (s, e) => { aScrollPositionChanged(e.Position); };

                iHandlers.Handler.Eval("$('.header-widget-title').hide(); $('#" + scroller.Id + "').on('scroll', function(e) { " +
                                        "var pos = $('#" + scroller.Id + "').data('ohj').getScrollVerticalPosition();" +
                                        "if(pos < 22  ) { $('." + "header-widget-title" + "').hide(); } else { $('." + "header-widget-title" + "').show(); } });");

                DatumListItemControlProvider controlProvider = new DatumListItemControlProvider(iAppTab, iWatchableCurrentRoom, true, false, true, this, iSearcher, iProxyMediaEndpoint, ShowMetadata, new SingleItemListSelectionManager(), iPlaylists, iFavouritesManager, scroller, null, null);
                ViewListLayoutDatum<DatumListWidget> viewAll = new ViewListLayoutDatum<DatumListWidget>(iAppTab, scroller, aSnapshotProvider, controlProvider, false, false, aScrollPosition, aScrollPositionChanged, indexmap, 112, iNoDataText);
                BrowseInfoView viewInfo = new BrowseInfoView(iAppTab, viewAll, iWatchableCurrentRoom, iProxyMediaEndpoint, aMediaDatum, aDefaultTitle, artRequestWidth, artRequestWidth, iPlaylists, false, iFavouritesManager, scroller, ShowMetadata);
                scroller.Add(viewInfo);

                viewContainer.Add(scroller);

                aContainer.Add(viewContainer);

                viewAll.Bind();

                return new ViewHolder(viewAll, viewContainer);
            }
        }

        /// <summary>
        /// Replaces any open dialog. The endpoint is passed only for TuneIn stations; other items
        /// get a dialog with a null endpoint.
        /// </summary>
        private void ShowMetadata(IMediaDatum aMediaDatum)
        {
            if (iMediaDatumDialog != null)
            {
                iMediaDatumDialog.Dispose();
                iMediaDatumDialog = null;
            }

            if(Helper.IsTuneInStation(iAppTab.Network.TagManager, aMediaDatum))
            {
                iMediaDatumDialog = new MediaDatumDialog(iAppTab, iContainer, aMediaDatum, iProxyMediaEndpoint);
            }
            else
            {
                iMediaDatumDialog = new MediaDatumDialog(iAppTab, iContainer, aMediaDatum, null);
            }
        }

        /// <summary>
        /// The create callback gets the index to highlight, replaces any existing map with a new
        /// one over '#', A to Z and '+', adds it to the container and records it; the release
        /// callback forgets the field and removes the given map.
        /// </summary>
        private IIndexMapFactory CreateIndexMap(IContainerControl aContainer)
        {
            return new LambdaIndexMapFactory(alpha =>
            {
                if(iIndexMap != null)
                {
                    Helper.FindAndRemoveChild(aContainer, iIndexMap);
                }

                iIndexMap = iHandlers.HandlerOhJ.CreateIndexMap(new JIndexMapOptions { Elements = "#ABCDEFGHIJKLMNOPQRSTUVWXYZ+", Index = alpha, FontSizeFiddle = 0.7 });

                aContainer.Add(iIndexMap);

                return iIndexMap;
            }, map =>
            {
                iIndexMap = null;
                Helper.FindAndRemoveChild(aContainer, map);
            });
        }

        /// <summary>
        /// Shows a view fed by a snapshot provider the caller supplies, titled aTitle. Forward
        /// history is trimmed first. An empty provider skips session creation, because CreateView
        /// returns null for it anyway.
        /// </summary>
        public void NavigateWithSnapshotProvider(ISnapshotProvider<IMediaDatum> aSnaphotProvider, string aTitle, bool aRoot)
        {
            CleanupPreviousView();

            if (iMediaSession == null && !(aSnaphotProvider is SnapshotProviderEmpty))
            {
                iCreateSessionWidget = new CreateSessionActionWidget(iAppTab, iProxyMediaEndpoint, null);
                iContainer.Add(iCreateSessionWidget);
                iCreateSessionWidget.Create("ContentBrowser.NavigateWithSnapshotProvider", session =>
                {
                    iDisposeHandler.WhenNotDisposed(() =>
                    {
                        if (iMediaSession != null)
                        {
                            iMediaSession.Dispose();
                        }

                        iMediaSession = session;

                        // Whatever view is current when the session arrives is removed, so the
                        // requested view is the only one added.
                        ClearCurrentView();

                        DoNavigateWithSnapshotProvider(aSnaphotProvider, aTitle, aRoot);
                        Helper.FindAndRemoveChild(iContainer, iCreateSessionWidget);
                    });
                });
            }
            else
            {
                DoNavigateWithSnapshotProvider(aSnaphotProvider, aTitle, aRoot);
            }
        }

        /// <summary>
        /// The entry has a null datum and the given title, so the view gets root-sized art and
        /// aTitle as its header title. Scroll changes are ignored (empty callback), and aRoot
        /// decides whether the history restarts.
        /// </summary>
        private void DoNavigateWithSnapshotProvider(ISnapshotProvider<IMediaDatum> aSnapshotProvider, string aTitle, bool aRoot)
        {
            MediaView browsedView = new MediaView(null, aTitle);
            browsedView.SnapshotProvider = aSnapshotProvider;
            browsedView.ScrollPosition = 0;

            ViewHolder holder = CreateView(iContainer, aSnapshotProvider, null, 0, (aPos) => { }, browsedView.Title);

            browsedView.IsRoot = aRoot;

            if (browsedView.IsRoot)
            {
                iHistory.Clear();
            }

            iHistory.Add(browsedView);
            iCurrentIndex = iHistory.Count;
            iTitle.Update(browsedView.Title);
            iCurrentView = holder;
            iBackAvailable.Update(!browsedView.IsRoot);
            iIsHome.Update(browsedView.IsRoot);
        }

        /// <summary>
        /// Public entry point with no-op success and error callbacks; a null datum navigates to the
        /// root.
        /// </summary>
        public void NavigateToMedia(IMediaDatum aMediaDatum, ITag aParentTag, int aScrollPosition)
        {
            NavigateToMedia(aMediaDatum, aParentTag, aScrollPosition, (NullActionIMediaDatum) => { }, () => { });
        }

        private void NavigateToMedia(IMediaDatum aMediaDatum, ITag aParentTag, int aScrollPosition, Action<IMediaDatum> aSuccessCallback, Action aErrorCallback)
        {
            // Entries after the current index are dropped before the new level is appended.
            CleanupPreviousView();

            if (iMediaSession == null)
            {
                iCreateSessionWidget = new CreateSessionActionWidget(iAppTab, iProxyMediaEndpoint, null);
                iContainer.Add(iCreateSessionWidget);
                iCreateSessionWidget.Create("ContentBrowser.NavigateToMedia", session =>
                {
                    iDisposeHandler.WhenNotDisposed(() =>
                    {
                        if (iMediaSession != null)
                        {
                            iMediaSession.Dispose();
                        }

                        iMediaSession = session;

                        ClearCurrentView();

                        DoNavigateToMedia(aMediaDatum, aScrollPosition, aSuccessCallback, aErrorCallback);
                        Helper.FindAndRemoveChild(iContainer, iCreateSessionWidget);
                    });
                });
            }
            else
            {
                DoNavigateToMedia(aMediaDatum, aScrollPosition, aSuccessCallback, aErrorCallback);
            }
        }

        /// <summary>
        /// A null datum is the root and restarts the history. TuneIn non-album levels use the
        /// TuneIn provider, which can switch the layout through ModifyViewState. After the view is
        /// built the entry is appended, iCurrentIndex becomes the count, watchables are updated,
        /// the history is saved and aSuccessCallback gets the datum; aErrorCallback is not used
        /// here.
        /// </summary>
        private void DoNavigateToMedia(IMediaDatum aMediaDatum, int aScrollPosition, Action<IMediaDatum> aSuccessCallback, Action aErrorCallback)
        {
            MediaView browsedView = new MediaView(aMediaDatum, Helper.GetTitle(iNetwork, aMediaDatum, iProxyMediaEndpoint));
            browsedView.ScrollPosition = aScrollPosition;

            ISnapshotProvider<IMediaDatum> snapshotProvider;

            if (iProxyMediaEndpoint.Id == TuneInService.kServiceId && !Helper.IsAlbum(iAppTab.Network, aMediaDatum))
            {
                snapshotProvider = new SnapshotProviderBrowseTuneIn(iAppTab.Network.TagManager, iMediaSession, aMediaDatum, ModifyViewState);
            }
            else
            {
                snapshotProvider = new SnapshotProviderBrowse(iMediaSession, aMediaDatum);
            }
            
            ViewHolder holder = CreateView(iContainer, snapshotProvider, aMediaDatum, aScrollPosition, (aPos) =>
            {
                browsedView.ScrollPosition = aPos;
                UpdateHistory();
            });

            browsedView.IsRoot = (aMediaDatum == null);

            if (browsedView.IsRoot)
            {
                iHistory.Clear();
            }

            iHistory.Add(browsedView);
            iCurrentIndex = iHistory.Count;
            iBackAvailable.Update(!browsedView.IsRoot);
            iIsHome.Update(browsedView.IsRoot);
            iCurrentView = holder;
            iTitle.Update(browsedView.Title);
            UpdateHistory();

            aSuccessCallback(browsedView.Datum);
        }

        /// <summary>
        /// Intermediate replay step: appends the entry through GetMediaView without building a
        /// view, reads every child (0 to Total) and passes the first child whose title equals
        /// aNextHistoryTitle to aSuccessCallback, or calls aErrorCallback if none matches.
        /// </summary>
        private void DoNavigateToHistory(IMediaDatum aMediaDatum, string aNextHistoryTitle, int aScrollPosition, Action<IMediaDatum> aSuccessCallback, Action aErrorCallback)
        {
            MediaView browsedView = GetMediaView(aMediaDatum, aScrollPosition);

            SnapshotProviderBrowse snapshotProvider = new SnapshotProviderBrowse(iMediaSession, aMediaDatum);

            // The Bind callback may deliver more than one snapshot; only the first read decides
            // success or error.
            bool hasRead = false;

            snapshotProvider.Bind(snapshot => snapshot.Read(0, snapshot.Total, result =>
            {
                if(!hasRead)
                {
                    hasRead = true;

                    bool found = false;

                    foreach (IMediaDatum datum in result.Data)
                    {
                        if (Helper.GetTitle(iAppTab.Network, datum) == aNextHistoryTitle)
                        {
                            aSuccessCallback(datum);
                            found = true;
                            break;
                        }
                    }

                    if(!found)
                    {
                        aErrorCallback();
                    }
                }
            }));
        }

        /// <summary>
        /// Builds and appends a history entry without a view. TuneIn titles are computed with the
        /// endpoint. A null datum marks the root, hides any session error and restarts the history.
        /// Back and home are updated, but the title watchable is not, and nothing is saved.
        /// </summary>
        private MediaView GetMediaView(IMediaDatum aMediaDatum, int aScrollPosition)
        {
            string datumTitle = null;
            
            if(iProxyMediaEndpoint.Id == TuneInService.kServiceId)
            {
                datumTitle = Helper.GetTitle(iNetwork, aMediaDatum, iProxyMediaEndpoint);
            }
            else
            {
                datumTitle = Helper.GetTitle(iNetwork, aMediaDatum);
            }

            MediaView browsedView = new MediaView(aMediaDatum, datumTitle);
            browsedView.ScrollPosition = aScrollPosition;

            browsedView.IsRoot = (aMediaDatum == null);

            if (browsedView.IsRoot && iCreateSessionWidget != null)
            {
                iCreateSessionWidget.HideError();
            }

            if (browsedView.IsRoot)
            {
                iHistory.Clear();
            }

            iHistory.Add(browsedView);
            iCurrentIndex = iHistory.Count;
            iBackAvailable.Update(!browsedView.IsRoot);
            iIsHome.Update(browsedView.IsRoot);

            return browsedView;
        }

        /// <summary>
        /// Saves a read-only wrapper of the list. For TuneIn, saving is skipped whenever the last
        /// entry is an album.
        /// </summary>
        private void UpdateHistory()
        {
            if(iProxyMediaEndpoint.Id == TuneInService.kServiceId && iHistory.Count > 0 && Helper.IsAlbum(iAppTab.Network, iHistory.Last().Datum))
            {
                return;
            }

            iPersistence.SetBrowserHistory(iHistory.AsReadOnly());
        }

        /// <summary>
        /// An empty next title marks the final level, which DoNavigateToMedia shows; otherwise
        /// DoNavigateToHistory only records the level and searches its children. Both wait for a
        /// session when there is none.
        /// </summary>
        private void NavigateToHistory(IMediaDatum aMediaDatum, string aNextHistoryTitle, int aScrollPosition, Action<IMediaDatum> aSuccessCallback, Action aErrorCallback)
        {
            if (iMediaSession == null)
            {
                iCreateSessionWidget = new CreateSessionActionWidget(iAppTab, iProxyMediaEndpoint, null);
                iContainer.Add(iCreateSessionWidget);
                iCreateSessionWidget.Create("ContentBrowser.NavigateToHistory", session =>
                {
                    iDisposeHandler.WhenNotDisposed(() =>
                    {
                        if (iMediaSession != null)
                        {
                            iMediaSession.Dispose();
                        }

                        iMediaSession = session;

                        if(string.IsNullOrEmpty(aNextHistoryTitle))
                        {
                            DoNavigateToMedia(aMediaDatum, aScrollPosition, aSuccessCallback, aErrorCallback);
                        }
                        else
                        {
                            DoNavigateToHistory(aMediaDatum, aNextHistoryTitle, aScrollPosition, aSuccessCallback, aErrorCallback);
                        }
                        
                        Helper.FindAndRemoveChild(iContainer, iCreateSessionWidget);
                    });
                });
            }
            else
            {
                if (string.IsNullOrEmpty(aNextHistoryTitle))
                {
                    DoNavigateToMedia(aMediaDatum, aScrollPosition, aSuccessCallback, aErrorCallback);
                }
                else
                {
                    DoNavigateToHistory(aMediaDatum, aNextHistoryTitle, aScrollPosition, aSuccessCallback, aErrorCallback);
                }
            }
        }

        /// <summary>
        /// Example: history [A,B,C] at index 2 becomes [A,B] and is saved. At index 0 nothing is
        /// removed or saved.
        /// </summary>
        private void CleanupPreviousView()
        {
            if (iCurrentIndex > 0)
            {
                ClearCurrentView();
                iHistory = iHistory.Take(iCurrentIndex).ToList();
                UpdateHistory();
            }
        }

        /// <summary>
        /// aListView true asks for list layout. The setting changes only when it currently shows
        /// the other layout, for example IsTileView true with aListView true gives
        /// SetIsTileView(false), and the settings binding then rebuilds the view. The tile/list
        /// switch is disabled in every case.
        /// </summary>
        private void ModifyViewState(bool aListView)
        {
            if(iPersistence.WatchableSettings.Value.IsTileView == aListView)
            {
                iPersistence.SetIsTileView(!aListView);
            }

            iViewChangeAvailable.Update(false);
        }

        #region Properties
        public ITopologyNetwork Network
        {
            get
            {
                return iNetwork;
            }
        }

        public IWatchable<bool> BackAvailable
        {
            get
            {
                return iBackAvailable;
            }
        }

        public IWatchable<bool> IsHome
        {
            get
            {
                return iIsHome;
            }
        }

        public IWatchable<string> Title
        {
            get
            {
                return iTitle;
            }
        }

        public IWatchable<bool> ViewChangeAvailable
        {
            get
            {
                return iViewChangeAvailable;
            }
        }

        public IWatchable<IRoomController> CurrentRoom
        {
            get
            {
                return iWatchableCurrentRoom;
            }
        }

        public IProxyMediaEndpoint ProxyMediaEndpoint
        {
            get
            {
                return iProxyMediaEndpoint;
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// For TuneIn the saved layout is set back to list. The dispose handler goes first so
        /// pending session and timer callbacks become no-ops, then the dialog, binding, timer,
        /// view, watchables and session are released and the container class is removed.
        /// </summary>
        public void Dispose()
        {
            if (iProxyMediaEndpoint != null && iProxyMediaEndpoint.Id == TuneInService.kServiceId)
            {
                iPersistence.SetIsTileView(false);
            }

            iDisposeHandler.Dispose();

            if (iMediaDatumDialog != null)
            {
                iMediaDatumDialog.Dispose();
                iMediaDatumDialog = null;
            }

            iWatchableSettingsBinding.Dispose();

            if(iLoadHistoryTimerHack != null)
            {
                iLoadHistoryTimerHack.Dispose();
                iLoadHistoryTimerHack = null;
            }

            ClearCurrentView();

            iIsHome.Dispose();
            iBackAvailable.Dispose();
            iViewChangeAvailable.Dispose();
            iTitle.Dispose();

            if (iMediaSession != null)
            {
                iMediaSession.Dispose();
                iMediaSession = null;
            }

            iContainer.RemoveClass("contentbrowser");
        }
        #endregion
    }
}

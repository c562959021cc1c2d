/*
 * Builds, for one browse container, a scroller that holds a single view whose layout depends on
 * the parent tag and on whether the endpoint is the playlists endpoint. The constructor only
 * stores shared collaborators, and all the work happens in each CreateView call. That call links
 * the scroller to the persisted scroll position, wraps the session and datum in a snapshot
 * provider, and picks one of four branches: playlist tiles, editable playlist, track list, or
 * album tiles inside either an artist view or an info view. It then inserts the view at the top of
 * the scroller and returns both together.
 */
using System;
using System.Linq;
using System.Threading;
using CyreTro.Org;
using CyreTro.Os.App;
using CyreTro.Net.ControlPoint;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Lib.ContentData;
using Peldevio.KazooLib.Views.ContentItemView;
using Peldevio.KazooLib.Views.ControlProviders;
using Peldevio.KazooLib.Views.MediaView;
using Peldevio.KazooLib.Views.MediaView.ContentView;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views.ContentView
{
    /// <summary>
    /// Builds the scrolling view for a browse container. The layout is chosen from the parent tag
    /// and the endpoint, and the scroll position is remembered per settings key.
    /// </summary>
    class MusicBrowserSplitViewContent : ISplitViewContent
    {
        readonly AppTab iAppTab;
        readonly IProxyMediaEndpoint iProxyMediaEndpoint;
        readonly ISearcher iSearcher;
        readonly IWatchable<IRoomController> iWatchableCurrentRoom;
        /// <summary>
        /// Read for the starting scroll position through WatchableSettings and written on reset and
        /// on scroll end, always under the caller's settings key.
        /// </summary>
        readonly MusicViewPersistence iPersistence;
        readonly IPlaylistsController iPlaylists;
        readonly IContainerControl iToastContainer;
        /// <summary>
        /// Passed into every view that CreateView builds and into the track list decorator.
        /// </summary>
        readonly IMediaEndpointFavouritesManager iFavouritesManager;

        public MusicBrowserSplitViewContent(AppTab aAppTab, IProxyMediaEndpoint aProxyMediaEndpoint, ISearcher aSearcher, IWatchable<IRoomController> aWatchableCurrentRoom, MusicViewPersistence aPersistence, IPlaylistsController aPlaylists, IContainerControl aToastContainer, IMediaEndpointFavouritesManager aFavouritesManager)
        {
            iAppTab = aAppTab;
            iProxyMediaEndpoint = aProxyMediaEndpoint;
            iSearcher = aSearcher;
            iWatchableCurrentRoom = aWatchableCurrentRoom;
            iPersistence = aPersistence;
            iPlaylists = aPlaylists;
            iToastContainer = aToastContainer;
            iFavouritesManager = aFavouritesManager;
        }

        /// <summary>
        /// aSession and aMediaDatum feed the snapshot provider, and aBrowser goes to the tile views
        /// and the track decorator. aNoDataText is used as given except for artist or composer
        /// parents, which get their own message.
        /// </summary>
        public ViewHolder CreateView(IMediaDatum aMediaDatum, IMediaEndpointSession aSession, IContentBrowser aBrowser, ITag aParentTag, string aSettingsKey, CancellationToken aCancellationToken, Action<IMediaDatum> aShowMetadata, bool aResetView, string aNoDataText)
        {
            // A reset stores 0, so the providers below read position 0 instead of the saved one.
            if (aResetView)
            {
                iPersistence.SetScrollPosition(aSettingsKey, 0);
            }

            var scroller = iAppTab.TabHandler.HandlerOhJ.CreateScroller(new JScrollerOptions { });
            // The position is saved only when scrolling ends, not on every scroll step.
            scroller.ScrollEnd += (s, e) =>
            {
                // The stored position is what the providers read on the next CreateView with the
                // same key, so returning to this container restores the position unless aResetView
                // is set.
                iPersistence.SetScrollPosition(aSettingsKey, e.Position);
            };

            // One provider per call; the editable branch hands it to EditablePlaylistView instead
            // of to a layout provider.
            var snapshotProvider = new SnapshotProviderBrowse(aSession, aMediaDatum);

            // Every branch assigns view, so it is set by the time it is inserted below.
            IView view = null;

            // Throws or fails if the datum has no container title.
            string header = aMediaDatum[iAppTab.Network.TagManager.Container.Title].Value;

            // Branch order matters. The editable check comes after the playlist parent check, so
            // playlist tiles under a playlist parent are never editable.
            if (aParentTag == iAppTab.Network.TagManager.Playlist.Playlist)
            {
                var decorator =
                    new MediaDatumControlProvider<PlaylistTileViewWithPlaylistDialog>(
                        aIdx => new PlaylistTileViewWithPlaylistDialog(iAppTab, aBrowser, iWatchableCurrentRoom, aParentTag));
                // The start position is read once, here at creation; the aPos callback does
                // nothing, so saving the position relies only on the ScrollEnd handler above.
                var provider = new ViewTileLayoutDatum<PlaylistTileViewWithPlaylistDialog>(iAppTab, scroller, snapshotProvider, decorator,
                                                                  iPersistence.WatchableSettings.Value.
                                                                      GetScrollPosition(
                                                                          aSettingsKey),
                                                                  aPos => { }, null, 0, aWidthOffset: 50, aNoDataText: aNoDataText);

                // The playlist, track and plain album branches all use the same 140 and 100 image
                // sizes and aForceHeader false.
                view = new BrowseInfoView(iAppTab, provider, iWatchableCurrentRoom, iProxyMediaEndpoint, aMediaDatum, header, aImageSize: 140, aNoImageSize: 100, aPlaylists: iPlaylists, aForceHeader: false, aFavouritesManager: iFavouritesManager, aParentScroller: scroller, aShowMetadata: aShowMetadata);
                provider.Bind();
            }
            else if (iProxyMediaEndpoint == iPlaylists.Endpoint && aMediaDatum.Type.Contains(iAppTab.Network.TagManager.Playlist.Playlist))
            {
                // The only branch that gets the toast container, and it uses larger 160 and 120
                // image sizes; it takes the snapshot provider and scroller directly.
                var v = new EditablePlaylistView(iAppTab, iWatchableCurrentRoom, iProxyMediaEndpoint, aMediaDatum, header, aImageSize: 160, aNoImageSize: 120, aPlaylists: iPlaylists, aSnapshotProvider: snapshotProvider, aScroller: scroller, aShowMetadata: aShowMetadata, aToastContainer: iToastContainer, aFavouritesManager: iFavouritesManager);
                // No provider Bind call in this branch. The view comes from the
                // EditablePlaylistView wrapper.
                view = v.View;
            }
            else if (aParentTag == iAppTab.Network.TagManager.Audio.Track)
            {
                // A new SingleItemListSelectionManager per call keeps selection within this view,
                // so a selection here never carries over from an earlier view.
                var decorator = new DatumListItemControlProvider(iAppTab, iWatchableCurrentRoom, true, false, true,
                    aBrowser, iSearcher, iProxyMediaEndpoint, aShowMetadata, new SingleItemListSelectionManager(), iPlaylists, aFavouritesManager: iFavouritesManager, aParentScroller: scroller, aParentTag: aParentTag);

                // A list layout instead of tiles, reading the same saved position under the same
                // key; position reports are again ignored.
                var provider = new ViewListLayoutDatum<DatumListWidget>(iAppTab, scroller, snapshotProvider, decorator,
                                                                          false, false,
                                                                          iPersistence.WatchableSettings.Value.
                                                                              GetScrollPosition(
                                                                                  aSettingsKey),
                                                                          aPos => { }, null, aContentOffset: 0, aNoDataText: aNoDataText);

                view = new BrowseInfoView(iAppTab, provider, iWatchableCurrentRoom, iProxyMediaEndpoint, aMediaDatum, header, aImageSize: 140, aNoImageSize: 100, aPlaylists: iPlaylists, aForceHeader: false, aFavouritesManager: iFavouritesManager, aParentScroller: scroller, aShowMetadata: aShowMetadata);
                provider.Bind();
            }
            else
            {   

                // The factory ignores the index, so every tile is a new
                // AlbumTileViewWithAlbumDialog built with the same browser, room and parent tag.
                var decorator =
                    new MediaDatumControlProvider<AlbumTileViewWithAlbumDialog>(
                        aIdx => new AlbumTileViewWithAlbumDialog(iAppTab, aBrowser, iWatchableCurrentRoom, aParentTag));
                // Artist and composer parents get ArtistView and their own empty-data message.
                bool isArtistOrComposer = aParentTag == iAppTab.Network.TagManager.Audio.Artist ||
                                          aParentTag == iAppTab.Network.TagManager.Audio.Composer;

                // Example: an Artist or Composer parent gets "No albums found for this artist" as
                // its empty text, while any other parent keeps the caller's aNoDataText.
                var provider = new ViewTileLayoutDatum<AlbumTileViewWithAlbumDialog>(iAppTab, scroller, snapshotProvider, decorator,
                                                                   iPersistence.WatchableSettings.Value.
                                                                       GetScrollPosition(
                                                                           aSettingsKey),
                                                                   aPos => { }, null, 0, aWidthOffset: 50,
                                                                   aNoDataText: isArtistOrComposer ? "No albums found for this artist" : aNoDataText);

                if (isArtistOrComposer)
                {
                    // Unlike BrowseInfoView, ArtistView is given no image sizes and no
                    // aForceHeader.
                    var artistView = new ArtistView(iAppTab, provider, iWatchableCurrentRoom,
                        iProxyMediaEndpoint, aMediaDatum, header, aPlaylists: iPlaylists,
                        aFavouritesManager: iFavouritesManager, aParentScroller: scroller, aShowMetadata: aShowMetadata);
                    // The text section can change height, so the scroller is refreshed to
                    // recalculate its extent.
                    artistView.TextStateChanged += (s, e) => scroller.Refresh();
                    view = artistView;
                }
                else
                {
                    // Reached by any parent tag not matched above, not only album parents.
                    view = new BrowseInfoView(iAppTab, provider, iWatchableCurrentRoom,
                        iProxyMediaEndpoint, aMediaDatum, header, aImageSize: 140, aNoImageSize: 100,
                        aPlaylists: iPlaylists, aForceHeader: false, aFavouritesManager: iFavouritesManager, aParentScroller: scroller,
                        aShowMetadata: aShowMetadata);
                }

                // Bind is called after the view is built around the provider, in every tile and
                // list branch.
                provider.Bind();
            }

            
            // The view goes at index 0, ahead of anything the layout provider has already placed
            // in the scroller.
            scroller.Insert(view, 0);

            // The caller receives the view together with its scroller, which also carries the
            // scroll-end handler that persists the position.
            return new ViewHolder(view, scroller);
        }
    }
}

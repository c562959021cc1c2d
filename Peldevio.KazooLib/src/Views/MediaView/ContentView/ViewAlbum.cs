/*
 * Album track-list view built on the tracks-container base, to which it passes its arguments
 * unchanged plus a fixed value. It fills the header title from the album title helper, the
 * subtitle from the album artist tag, and sets no description.
 */
namespace Peldevio.KazooLib.Views.MediaView.ContentView {
    using System;

    using CyreTro.Os.App;

    using Peldevio.KazooLib.Lib;
    using Peldevio.KazooLib.Views.ContentView;

    public class ViewAlbum : ViewTracksContainer {
        public ViewAlbum(
            AppTab aAppTab,
            IContentBrowser aBrowser,
            IMediaDatum aMediaDatum,
            ISnapshotProvider<IMediaDatum> aContentData,
            IWatchable<IRoomController> aWatchableCurrentRoom,
            ITag aParentTag,
            IMediaDatum aParentMediaDatum,
            Int32 aScrollPosition,
            IProxyMediaEndpoint aMediaEndpoint,
            Action<Int32> aScrollPositionChanged,
            ISearcher aSearcher,
            Action<IMediaDatum> aShowMetadata,
            IPlaylistsController aPlaylists,
            IMediaEndpointFavouritesManager aFavouritesManager)
            : base(
            aAppTab,
            aBrowser,
            aMediaDatum,
            aContentData,
            aWatchableCurrentRoom,
            aParentTag,
            aParentMediaDatum,
            aScrollPosition,
            aMediaEndpoint,
            aScrollPositionChanged,
            aSearcher,
            185,
            aShowMetadata,
            aPlaylists,
            aFavouritesManager) {
        }

        protected override void SetTitle() {
            // The title comes from Helper.GetAlbumTitle using the tab's network and this view's
            // datum.
            iHeader.Title = Helper.GetAlbumTitle(iAppTab.Network, iMediaDatum);
        }

        protected override void SetSubTitle() {
            // Without a datum or an album artist tag the subtitle is left as it was.
            if (iMediaDatum != null && iMediaDatum[iAppTab.Network.TagManager.Audio.AlbumArtist] != null) {
                iHeader.SubTitle = iMediaDatum[iAppTab.Network.TagManager.Audio.AlbumArtist].Value;
            }
        }

        /// <summary>
        /// Empty override, so this view sets no description.
        /// </summary>
        protected override void SetDescription()
        {
        }
    }
}

/*
 * Concrete dialog tile that fills the base tile from a playlist datum. Artwork comes from
 * Helper.GetArtwork with the default album image as fallback, the title from the playlist Title
 * tag, and the subtitle from the PlaylistTitle tag. Updates are wrapped in BeginUpdate/EndUpdate.
 */
using System;
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Views.ContentItemView
{
	public class PlaylistTileViewWithPlaylistDialog : DialogTileView
	{
        public PlaylistTileViewWithPlaylistDialog(AppTab aAppTab,
            IContentBrowser aBrowser,
            IWatchable<IRoomController> aWatchableCurrentRoom,
            ITag aParentTag)
            : base(aAppTab, aBrowser, aWatchableCurrentRoom, aParentTag) {}

        public override void SetContent(IMediaDatum aData)
        {
            iVisual.BeginUpdate();

            // Storing the datum here is what the base click handler navigates to.
            iMediaDatum = aData;

            iArtworkImage.Uri = Helper.GetArtwork(iAppTab.Network, iAppTab.Log, aData, kImageSize, Config.kDefaultAlbumImage);

            string name = String.Empty;
            // A missing tag, or a tag with a null Value, leaves the label as an empty string.
            if (aData.Metadata[iAppTab.Network.TagManager.Playlist.Title] != null && aData.Metadata[iAppTab.Network.TagManager.Playlist.Title].Value != null)
                name = aData.Metadata[iAppTab.Network.TagManager.Playlist.Title].Value;
            iTitleLabel.Text = name;

            string subTitle = String.Empty;
            if (aData.Metadata[iAppTab.Network.TagManager.Playlist.PlaylistTitle] != null && aData.Metadata[iAppTab.Network.TagManager.Playlist.PlaylistTitle].Value != null)
                subTitle = aData.Metadata[iAppTab.Network.TagManager.Playlist.PlaylistTitle].Value;
            iSubtitleLabel.Text = subTitle;

            iVisual.EndUpdate();
        }
	}

}

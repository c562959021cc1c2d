/*
 * Fills an album tile inherited from DialogTileView with one media item: artwork requested at size
 * 200 with the default album image as fallback, the album title, and the album artist tag as
 * subtitle. Each label is set to an empty string when no value is found, so a reused tile keeps no
 * text from an earlier item.
 */
using System;

using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;


namespace Peldevio.KazooLib.Views.ContentItemView
{
    public class AlbumTileViewWithAlbumDialog
        : DialogTileView
    {
        public AlbumTileViewWithAlbumDialog(AppTab aAppTab, IContentBrowser aBrowser, IWatchable<IRoomController> aWatchableCurrentRoom, ITag aParentTag)
            : base(aAppTab, aBrowser, aWatchableCurrentRoom, aParentTag)
        {
        }

        public override void SetContent(IMediaDatum aData)
        {
            // All label and image changes run between BeginUpdate and EndUpdate on the visual.
            iVisual.BeginUpdate();

            iMediaDatum = aData;

            iArtworkImage.Uri = Helper.GetArtwork(iAppTab.Network, iAppTab.Log, aData, 200, Config.kDefaultAlbumImage);

            var lName = Helper.GetAlbumTitle(iAppTab.Network, aData);
            if (!String.IsNullOrEmpty(lName))
            {
                iTitleLabel.Text = lName;
            }
            else
            {
                iTitleLabel.Text = "";
            }

            string lArtist = string.Empty;
            if (aData[iAppTab.Network.TagManager.Audio.AlbumArtist] != null)
            {
                lArtist = aData[iAppTab.Network.TagManager.Audio.AlbumArtist].Value;
            }

            if (!string.IsNullOrEmpty(lArtist))
            {
                iSubtitleLabel.Text = lArtist;
            }
            else
            {
                iSubtitleLabel.Text = "";
            }

            iVisual.EndUpdate();
        }
    }
}

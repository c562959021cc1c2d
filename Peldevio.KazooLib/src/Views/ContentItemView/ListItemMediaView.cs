/*
 * Builds one selectable list row for a media item: an optional artwork thumbnail, a title label
 * and a subtitle label inside a clickable container. The constructor creates the controls once,
 * and SetContent then fills them from a datum and its list index. A click toggles the row in the
 * shared selection manager before raising Clicked with that index and datum. For rows from the
 * playlists endpoint, the subtitle shows how long ago the playlist changed, worded by
 * FromatIntoMoment.
 */
using System;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Services;
using telreRen;
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.Runner.Framework;

namespace Peldevio.KazooLib.Views.ContentItemView
{
    public class ListItemMediaView : IViewControl, ISelectableListItem
    {
        /// <summary>
        /// Edge size passed to the artwork lookup for the thumbnail.
        /// </summary>
        private const uint kImageSize = 50;

        private readonly AppTab iAppTab;
        private IMediaDatum iMediaDatum;
        private JContainer iContainer; 
        private IContainerControl iBackgroundImageContainer;
        private IObservableImageControl iBackgroundImage;
        private ILabelControl iTitleLabel;
        private ILabelControl iArtistLabel;
        private int iIndex;
        /// <summary>
        /// Starts from the constructor argument, but SetContent can turn it off; after that the
        /// thumbnail is neither shown nor updated for this instance.
        /// </summary>
        private bool iIncludePreview;
        private readonly IListSelectionManager iSelectionManager;
        private IPlaylistsController iPlaylists;
        private IProxyMediaEndpoint iProxyMediaEndpoint;

        public event EventHandler<IndexedMediaDatumEventArgs> Clicked;

        public ListItemMediaView(AppTab aAppTab, bool aIncludePreview, IListSelectionManager aSelectionManager, IPlaylistsController aPlaylists, IProxyMediaEndpoint aProxyMediaEndpoint)
        {
            iAppTab = aAppTab;
            iIncludePreview = aIncludePreview;
            iSelectionManager = aSelectionManager;
            iPlaylists = aPlaylists;
            iProxyMediaEndpoint = aProxyMediaEndpoint;

            CreateControls();
        }

        public ListItemMediaView(AppTab aAppTab, bool aIncludePreview, string aTitle, IListSelectionManager aSelectionManager, IPlaylistsController aPlaylists, IProxyMediaEndpoint aProxyMediaEndpoint)
            : this(aAppTab, aIncludePreview, aSelectionManager, aPlaylists, aProxyMediaEndpoint)
        {
            // Sets the title label text, which SetContent later replaces.
            Title = aTitle;
        }

        private void CreateControls()
        {
            // Root container with the link and list-item classes; the thumbnail container and then
            // the title container are added into it.
            iContainer = iAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("common-link view-list-item ellipsis");

            if (iIncludePreview)
            {
                iBackgroundImageContainer = iAppTab.TabHandler.Handler.CreateContainer().WithClass("view-list-item-image");
                iBackgroundImage = iAppTab.ImageScheduler.CreateImage(Config.kDefaultAlbumImage);
                iBackgroundImage.Error += (s, e) =>
                                              {
                                                  // Swaps in the error image only when the failing URI
                                                  // is neither the error image itself nor empty, so a
                                                  // failing error image does not trigger the handler
                                                  // over and over.
                                                  if (iBackgroundImage.Uri != Config.kDefaultErrorImage && !string.IsNullOrEmpty(iBackgroundImage.Uri))
                                                  {
                                                      UserLog.Instance.Write("ListItemMediaView failed artwork request: " + iBackgroundImage.Uri);
                                                      iBackgroundImage.Uri = Config.kDefaultErrorImage;
                                                  }
                                              };
                iBackgroundImageContainer.Add(iBackgroundImage);
                iContainer.Add(iBackgroundImageContainer);
            }

            JContainer lTitleContainer = iAppTab.TabHandler.HandlerOhJ.CreateContainer();
            iTitleLabel = iAppTab.TabHandler.Handler.CreateLabel(string.Empty).WithClass("view-list-title");
            iArtistLabel = iAppTab.TabHandler.Handler.CreateLabel(string.Empty).WithClass("ellipsis view-list-subtitle common-text");

            lTitleContainer.Add(iTitleLabel);
            lTitleContainer.Add(iArtistLabel);

            iContainer.Add(lTitleContainer);

            // Selection is toggled before Clicked is raised, so handlers see the row's new
            // selection state.
            iContainer.Vclick += (s, e) =>
                                     {
                                         if (iSelectionManager.IsSelected(this))
                                         {
                                             iSelectionManager.Deselect(this);
                                         }
                                         else
                                         {
                                             iSelectionManager.Select(this);
                                         }
                                         
                                         if (Clicked != null)
                                         {
                                             Clicked(this, new IndexedMediaDatumEventArgs{Index = iIndex, Datum = iMediaDatum});
                                         }
                                     };
        }

        public void SetContent(int aIndex, IMediaDatum aMediaDatum)
        {
            iIndex = aIndex;
            iMediaDatum = aMediaDatum;

            // TuneIn items without container artwork get no thumbnail: the flag is cleared and the
            // image container hidden, so the next block is skipped.
            if (iProxyMediaEndpoint.Id == TuneInService.kServiceId && aMediaDatum[iAppTab.Network.TagManager.Container.Artwork] == null)
            {
                iIncludePreview = false;
                if (iBackgroundImageContainer != null)
                {
                    iBackgroundImageContainer.Visible = false;
                }
            }

            if (iIncludePreview)
            {
                iBackgroundImage.Uri = Helper.GetArtwork(iAppTab.Network, iAppTab.Log, iMediaDatum, kImageSize, Config.kDefaultAlbumImage);
            }

            var lTitle = Helper.GetTitle(iAppTab.Network, iMediaDatum);
            iTitleLabel.Text = lTitle;
            // An empty title is shown as "()" so the row never has a blank title line.
            if (string.IsNullOrEmpty(iTitleLabel.Text))
            {
                iTitleLabel.Text = "()";
            }

            // The subtitle prefers the Artist tag and falls back to AlbumArtist. It is left empty
            // when neither tag is present or when its value equals the title, so a datum titled
            // and credited "Intro" shows no subtitle.
            string lArtist = string.Empty;
            if (iMediaDatum[iAppTab.Network.TagManager.Audio.Artist] != null)
            {
                lArtist = iMediaDatum[iAppTab.Network.TagManager.Audio.Artist].Value;
            }
            else if (iMediaDatum[iAppTab.Network.TagManager.Audio.AlbumArtist] != null)
            {
                lArtist = iMediaDatum[iAppTab.Network.TagManager.Audio.AlbumArtist].Value;
            }

            if (!string.IsNullOrEmpty(lArtist) && lArtist != lTitle)
            {
                iArtistLabel.Text = lArtist;
            }
            else
            {
                iArtistLabel.Text = "";
            }

            // For playlist rows, the subtitle computed above is overwritten with the relative time
            // of the playlist's last change.
            if (iProxyMediaEndpoint == iPlaylists.Endpoint)
            {
                var lPlaylist = iPlaylists.GetPlaylist(iMediaDatum);
                iArtistLabel.Text = string.Format("{0}", FromatIntoMoment(lPlaylist.LastModified));
            }
        }

        public string Title
        {
            get { return iTitleLabel.Text; }
            set { iTitleLabel.Text = value; }
        }

        public IMediaDatum Content
        {
            get { return iMediaDatum; }
        }

        public string Id
        {
            get { return Container.Id; }
        }

        public IContainerControl Container
        {
            get { return iContainer; }
        }

        public void Dispose()
        {
            iContainer.Dispose();
        }

        public void Deselect()
        {
        }

        public void Select()
        {
        }

        /// <summary>
        /// Key used by the selection manager: the title label when no datum is set yet, otherwise
        /// the datum Id, then the Audio.Title tag value, and null when none of these exists.
        /// </summary>
        public string SelectionId
        {
            get
            { 
                if (iMediaDatum == null)
                {
                    return iTitleLabel.Text;
                }
                else if (iMediaDatum.Id != null)
                {
                    return iMediaDatum.Id;
                }
                else if (iMediaDatum[iAppTab.Network.TagManager.Audio.Title] != null)
                {
                    return iMediaDatum[iAppTab.Network.TagManager.Audio.Title].Value;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Turns the gap between now and aDate into rough English; a date in the future gives a
        /// negative gap and so "seconds ago".
        /// </summary>
        private string FromatIntoMoment(DateTime aDate)
        {
            var lDate = DateTime.Now - aDate;
            int lDays = (int)lDate.TotalDays;
            int lSeconds = (int)lDate.TotalSeconds;
            // The first 36 hours (129600 seconds) are worded in seconds, minutes or hours: 600
            // seconds gives ceil(10) = "10 minutes ago", and 10000 seconds gives ceil(2.78) = "3
            // hours ago". From 22 hours up it is "a day ago".
            if (lSeconds < 129600)
            {
                if (lSeconds < 45)
                    return "seconds ago";
                if (lSeconds < 90)
                    return "a minute ago";
                if (lSeconds < 2700)
                    return string.Format("{0} minutes ago", Math.Ceiling(((double)lSeconds / 60)));
                if (lSeconds < 5400)
                    return "an hour ago";
                if (lSeconds < 79200)
                    return string.Format("{0} hours ago", Math.Ceiling(((double)lSeconds / 3600)));
                if (lSeconds < 129600)
                    return "a day ago";
            }
            {
                // Older gaps fall through to whole days: under 25 days counts days, 200 days gives
                // ceil(200/30) = "7 months ago", and 1000 days gives ceil(1000/365) = "3 years
                // ago".
                if (lDays < 25)
                    return string.Format("{0} days ago", lDays);
                if (lDays < 45)
                    return "a month ago";
                if (lDays < 345)
                    return string.Format("{0} months ago", Math.Ceiling((double)lDays / 30));
                if (lDays < 547)
                    return "a year ago";
                return string.Format("{0} years ago", Math.Ceiling((double)lDays / 365));
            }
        }
    }
}

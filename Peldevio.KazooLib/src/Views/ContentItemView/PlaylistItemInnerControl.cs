/*
 * Builds one row of a playlist list and refills it whenever the row is bound to a list item. The
 * row holds artwork, a hint image, title, album and artist lines, a quality badge, a favourite
 * badge and a track-actions widget, all in one container. The constructor builds the controls
 * once, and SetValue then chooses what to show from the item's display type: header, single track,
 * last track or other. Tapping the row toggles it in the shared selection manager, and Select and
 * Deselect show or hide the actions. Setting EditMode turns that toggle off and hides the actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Providers;
using Peldevio.KazooLib.Widgets;
using Peldevio.KazooLib.Lib;
using CyreTro.Runner.Framework;
using Peldevio.KazooLib.Views.CommonView;

namespace Peldevio.KazooLib.Views.ContentItemView
{
    /// <summary>
    /// Provides a UI control for a playlist item. This control will contain
    /// detail widgets that each hold persistent information about the playlist
    /// item (e.g. song name, band name etc).
    /// </summary>
    public class PlaylistItemInnerControl : IInnerControl<IMediaDatum>, IControl, IDisposable, ISelectableListItem
    {
        /// <summary>
        /// Artwork size requested from Helper.GetArtwork in SetValue.
        /// </summary>
        const uint kImageSize = 60;
        readonly DisposeHandler iDisposeHandler;
        readonly IPlaylistsController iPlaylists;
        readonly JScroller iParentScroller;

        JContainer iContainer;
        IMediaDatum iMediaDatum;
        /// <summary>
        /// The bound item's whole group. SetValue sets it together with iMediaDatum, and
        /// SelectionId walks it when the row is an album header.
        /// </summary>
        IEnumerable<IMediaDatum> iMediaDatums;

        ILabelControl iQualityBadgeLabel;

        IObservableImageControl iImage;
        IObservableImageControl iHintImage;
        ILabelControl iTitleLabel;
        ILabelControl iArtistLabel;
        ILabelControl iAlbumLabel;
        AppTab iAppTab;
        IContainerControl iImageContainer;
        IContainerControl iArtistContainer;
        IContainerControl iAlbumContainer;
        IWatchable<IRoomController> iWatchableCurrentRoom;
        TrackActionsWidget iTrackSelectedActionsWidget;

        IContainerControl iQualityContainer;
        IContainerControl iFavouritedBadgeContainer;

        IProxyMediaEndpoint iProxyMediaEndpoint;
        readonly IListSelectionManager iSelectionManager;

        readonly IMediaEndpointFavouritesManager iFavouritesManager;

        readonly Action<IMediaDatum> iShowMetadata;
        bool iEditMode;
        /// <summary>
        /// True when the bound item is a HEADER. It makes the title show the album, builds
        /// SelectionId from the whole group and keeps the favourite badge hidden.
        /// </summary>
        bool iIsAlbumHeader;

        public PlaylistItemInnerControl(AppTab aAppTab, IProxyMediaEndpoint aProxyMediaEndpoint, IWatchable<IRoomController> aWatchableCurrentRoom, 
            IListSelectionManager aSelectionManager, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager,
            JScroller aParentScroller, Action<IMediaDatum> aShowMetadata)
        {
            iDisposeHandler = new DisposeHandler();
            iAppTab = aAppTab;
            iProxyMediaEndpoint = aProxyMediaEndpoint;
            iWatchableCurrentRoom = aWatchableCurrentRoom;

            iSelectionManager = aSelectionManager;
            iShowMetadata = aShowMetadata;
            iPlaylists = aPlaylists;
            iFavouritesManager = aFavouritesManager;
            iParentScroller = aParentScroller;

            // Every control field is created here, so the other members can use them without null
            // checks.
            CreateControls(aAppTab);
        }

        void CreateControls(AppTab aAppTab)
        {
            iContainer = aAppTab.TabHandler.HandlerOhJ.CreateContainer()
                .WithClass("widget-playlist-item common-link");

            iImageContainer = aAppTab.TabHandler.Handler.CreateContainer()
                .WithClass("view-list-item-image");
            // Starts on the default album image until SetValue supplies the real artwork URI.
            iImage = iAppTab.ImageScheduler.CreateImage(Config.kDefaultAlbumImage);
            iImage.Error += (s, e) =>
                {
                    // Swaps a failed artwork request for the error image and logs it. If the error
                    // image itself fails, this condition is false, so it is not set again and the
                    // handler cannot loop. An empty URI is also skipped.
                    if (iImage.Uri != Config.kDefaultErrorImage && !String.IsNullOrEmpty(iImage.Uri))
                    {
                        UserLog.Instance.Write(
                            String.Format("PlaylistTrackWidget failed artwork request: {0}", iImage.Uri));
                        iImage.Uri = Config.kDefaultErrorImage;
                    }
                };
            iImageContainer.Add(iImage);
            iContainer.Add(iImageContainer);

            // Starts with no URI. SetValue sets its URI and visibility from the endpoint hint.
            iHintImage = aAppTab.TabHandler.Handler.CreateImage(String.Empty)
                .WithClass("playlist-hint");
            iContainer.Add(iHintImage);

            var contentContainer = aAppTab.TabHandler.Handler.CreateContainer()
                .WithClass("widget-playlist-item-content");

            var headerContainer = aAppTab.TabHandler.Handler.CreateContainer().
                WithClass("widget-playlist-item-header ellipsis");
            iTitleLabel = aAppTab.TabHandler.Handler.CreateLabel(String.Empty);
            headerContainer.Add(iTitleLabel);
            contentContainer.Add(headerContainer);

            iAlbumContainer = aAppTab.TabHandler.Handler.CreateContainer()
                .WithClass("widget-playlist-item-subheader ellipsis");
            iAlbumLabel = aAppTab.TabHandler.Handler.CreateLabel(String.Empty);
            iAlbumContainer.Add(iAlbumLabel);
            // Kept hidden until SetValue finds a non-empty album for a single track.
            iAlbumContainer.Visible = false;
            contentContainer.Add(iAlbumContainer);

            iArtistContainer = aAppTab.TabHandler.Handler.CreateContainer()
                .WithClass("widget-playlist-item-subheader ellipsis");
            iArtistLabel = aAppTab.TabHandler.Handler.CreateLabel(String.Empty);
            iArtistContainer.Add(iArtistLabel);
            // Kept hidden until SetValue decides from the subtitle and display type whether an
            // artist line appears.
            iArtistContainer.Visible = false;
            contentContainer.Add(iArtistContainer);

            iContainer.Add(contentContainer);

            iFavouritedBadgeContainer = aAppTab.TabHandler.Handler.CreateContainer()
                .WithClass("widget-playlist-item-favourite-badge");
            iContainer.Add(iFavouritedBadgeContainer);

            iQualityContainer = aAppTab.TabHandler.Handler.CreateContainer()
                .WithClass("widget-playlist-item-quality");
            iQualityBadgeLabel = aAppTab.TabHandler.Handler.CreateLabel(String.Empty).
                WithClass("quality common-border-sm");
            iQualityContainer.Add(iQualityBadgeLabel);
            iContainer.Add(iQualityContainer);

            // The delegate given to the actions widget deselects this row in the selection manager
            // if it is still selected. This lets the widget close the row's selection.
            iTrackSelectedActionsWidget = new TrackActionsWidget(iAppTab, iParentScroller,
                                                                 iProxyMediaEndpoint, iWatchableCurrentRoom, iPlaylists,
                                                                 iFavouritesManager, false,
                                                                 "widget-playlist-track-actions",
                                                                 null, iShowMetadata, delegate
                                                                                          {
                                                                                              if (iSelectionManager.IsSelected(this))
                                                                                              {
                                                                                                  iSelectionManager.Deselect(this);
                                                                                              }
                                                                                          }, null);
            // The top-level action buttons stay hidden until the row is selected and
            // ShowTrackActions turns them on.
            iTrackSelectedActionsWidget.ToggleTopLevelButtonsVisibility(false);
            iContainer.Add(iTrackSelectedActionsWidget);

            iContainer.Vclick += (s, e) =>
                {
                    // In edit mode taps are ignored. Otherwise a tap flips this row's state in the
                    // selection manager.
                    if (!iEditMode)
                    {
                        if (iSelectionManager.IsSelected(this))
                        {
                            iSelectionManager.Deselect(this);
                        }
                        else
                        {
                            iSelectionManager.Select(this);
                        }
                    }
                };
        }

        void ShowTrackActions()
        {
            // Hides both badges while the actions show and marks the container as active.
            // HideTrackActions undoes each of these steps.
            iQualityContainer.Visible = false;
            iFavouritedBadgeContainer.Visible = false;
            iTrackSelectedActionsWidget.ToggleTopLevelButtonsVisibility(true);
            iContainer.AddClass("playlist-item-widget-action-active");
        }

        void HideTrackActions()
        {
            iContainer.RemoveClass("playlist-item-widget-action-active");
            iTrackSelectedActionsWidget.ToggleTopLevelButtonsVisibility(false);
            // The quality container is shown again, but the label inside it keeps whatever
            // visibility SetValue last gave it.
            iQualityContainer.Visible = true;
            // Uses the same test as SetValue instead of plain true. Rows that cannot be
            // favourited, and album headers, therefore get no badge back when deselected.
            iFavouritedBadgeContainer.Visible = iFavouritesManager.CanFavourite(iMediaDatum) && !iIsAlbumHeader;
        }

        public JContainer Container
        {
            get
            {
                return iContainer;
            }
        }

        public IMediaDatum MediaDatum
        {
            get
            {
                return iMediaDatum;
            }
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        public void Dispose()
        {
            // Disposes the handler first, then the container that holds every child control.
            iDisposeHandler.Dispose();

            iContainer.Dispose();
        }

        public void Deselect()
        {
            // Called through ISelectableListItem. It only changes what the row shows; selection
            // state lives in the manager.
            HideTrackActions();
        }

        public void Select()
        {
            ShowTrackActions();
        }

        public string SelectionId
        {
            get
            {
                // A header joins the ids of its whole group. For example, datums with ids "a" and
                // "b" give "ab". Any other row uses its own datum's id. Either way the result can
                // be empty when no datum has an id or title.
                var selectionId = String.Empty;
                if (iIsAlbumHeader)
                {
                    foreach (var datum in iMediaDatums)
                    {
                        selectionId += DatumId(datum);
                    }
                }
                else
                {
                    selectionId = DatumId(iMediaDatum);
                }
                return selectionId;
            }
        }

        string DatumId(IMediaDatum aDatum)
        {
            // Uses the datum's Id when it has one, then the value of its Title tag, and otherwise
            // an empty string.
            if (aDatum.Id != null)
            {
                return aDatum.Id;
            }
            if (aDatum[iAppTab.Network.TagManager.Audio.Title] != null)
            {
                return aDatum[iAppTab.Network.TagManager.Audio.Title].Value;
            }
            return string.Empty;
        }

        public bool EditMode
        {
            set
            {
                iEditMode = value;

                // Entering edit mode hides the action buttons and the whole actions widget.
                // Leaving edit mode shows the widget again, but the top-level buttons stay hidden
                // until the next Select.
                if (iEditMode)
                {
                    HideTrackActions();
                    iTrackSelectedActionsWidget.Hide();
                }
                else
                {
                    iTrackSelectedActionsWidget.Show();
                }

                // The link class is kept only outside edit mode and only when a datum is bound and
                // has a Uri tag. The null check covers EditMode being set before the first
                // SetValue.
                if (iEditMode)
                {
                    iContainer.RemoveClass("common-link");
                }
                else if (iMediaDatum != null && iMediaDatum[iAppTab.Network.TagManager.Audio.Uri] != null)
                {
                    iContainer.AddClass("common-link");
                }
                else
                {
                    iContainer.RemoveClass("common-link");
                }
            }
        }

        public void SetValue(IDraggableListItem<IMediaDatum> aItem)
        {
            iMediaDatum = aItem.Value;
            iMediaDatums = aItem.ValueGroup;
            // A header's actions work on the whole group; any other row's actions work on a
            // one-item list of its own datum.
            iTrackSelectedActionsWidget.SetMediaDatums(aItem.MediaPresetDisplayType == DraggableListItemType.HEADER ? iMediaDatums : new List<IMediaDatum> { iMediaDatum }, false);

            // A LASTTRACK row hides its artwork and hint image and uses a different rule for the
            // quality badge.
            var isLastDraggableTypeInGroup = aItem.MediaPresetDisplayType == DraggableListItemType.LASTTRACK;
            iIsAlbumHeader = aItem.MediaPresetDisplayType == DraggableListItemType.HEADER;

            var artist = Helper.GetTagValue(iMediaDatum[iAppTab.Network.TagManager.Audio.Artist]);

            // With no subtitle, the artist line appears only for a single track or a header; other
            // rows hide it and get the no-artist class. With a subtitle, the artist line always
            // appears, and a header shows "Various Artists" instead of the artist.
            if (string.IsNullOrEmpty(aItem.Subtitle))
            {
                if (aItem.MediaPresetDisplayType == DraggableListItemType.SINGLETRACK ||
                    iIsAlbumHeader)
                {
                    iArtistLabel.Text = artist;
                    iArtistContainer.Visible = true;
                    iContainer.RemoveClass("view-playlist-item-noartist");
                }
                else
                {
                    iArtistContainer.Visible = false;
                    iContainer.AddClass("view-playlist-item-noartist");
                }
            }
            else
            {
                iArtistContainer.Visible = true;
                iContainer.RemoveClass("view-playlist-item-noartist");

                if (iIsAlbumHeader)
                {
                    iArtistLabel.Text = "Various Artists";
                }
                else
                {
                    iArtistLabel.Text = artist;
                }
            }

            var album = Helper.GetTagValue(iMediaDatum[iAppTab.Network.TagManager.Audio.Album]);

            // Index and capped title are joined. For example, index 3 and title "Song" give "3.
            // Song". A header shows the album instead.
            var title = string.Format("{0}. {1}", aItem.Index, Helper.GetTitle(iAppTab.Network, iMediaDatum, Config.kMaxTrackTitleSize));

            iTitleLabel.Text = iIsAlbumHeader
                ? album
                : title;

            // The album line appears only for a SINGLETRACK row with a non-empty album. Every
            // other case clears the label as well as hiding it.
            var showAlbum = (!String.IsNullOrEmpty(album)
                             && (aItem.MediaPresetDisplayType == DraggableListItemType.SINGLETRACK));

            if (showAlbum)
            {
                iAlbumLabel.Text = album;
                iAlbumContainer.Visible = true;
            }
            else
            {
                iAlbumLabel.Text = string.Empty;
                iAlbumContainer.Visible = false;
            }

            //Only show artwork/hint for track containers that require it
            iImage.Uri = Helper.GetArtwork(iAppTab.Network, iAppTab.Log, iMediaDatum, kImageSize, Config.kDefaultAlbumImage);
            iImageContainer.Visible = !isLastDraggableTypeInGroup;

            // The hint is looked up only when artwork is visible, so LASTTRACK rows get an empty
            // hint and a hidden hint image. The URI is reassigned only when it changes.
            var hintUri = iImageContainer.Visible ? Helper.GetEndpointHint(iMediaDatum, iAppTab.Network) : string.Empty;

            if (hintUri == string.Empty)
            {
                iHintImage.Visible = false;
            } else
            {
                if(hintUri != iHintImage.Uri)
                    iHintImage.Uri = hintUri;
                iHintImage.Visible = true;
            }

            var qualityBadgeText = Helper.GetQualityBadge(iAppTab.Network.TagManager, iMediaDatum);

            // The group has one quality only when every datum gives the same badge. Badges
            // {"X","X"} give "X", while {"X","Y"} give "". A LASTTRACK row shows its badge only
            // when it differs from the group quality. Any other row shows its badge only when the
            // group quality is non-empty. A non-empty badge of its own is needed in both cases.
            var qualityOfTrackGroup = aItem.ValueGroup.Select(d => Helper.GetQualityBadge(iAppTab.Network.TagManager, d)).Distinct();
            var qualityOfGroup = String.Empty;

            if (qualityOfTrackGroup.Count() == 1)
            {
                qualityOfGroup = qualityOfTrackGroup.First();
            }
            // Show badge if the item doesn't have the same quality badge as the group, don't want to show badges for every group.
            var showQualityBadge = !String.IsNullOrEmpty(qualityBadgeText) && ((isLastDraggableTypeInGroup && qualityBadgeText != qualityOfGroup) ||
                                                                                (!isLastDraggableTypeInGroup && !String.IsNullOrEmpty(qualityOfGroup)));

            if (showQualityBadge) 
            {
                iQualityBadgeLabel.Text = qualityBadgeText;
                iQualityBadgeLabel.Visible = true;
            }
            else
            {
                iQualityBadgeLabel.Text = "";
                iQualityBadgeLabel.Visible = false;
            }

            // Non-header rows that can be favourited get the badge. Its star class is added or
            // removed from the current favourite state, so a rebound row does not keep the
            // previous item's star.
            if(iFavouritesManager.CanFavourite(iMediaDatum) && !iIsAlbumHeader)
            {
                iFavouritedBadgeContainer.Visible = true;

                if (iFavouritesManager.IsFavourited(iMediaDatum))
                {
                    iFavouritedBadgeContainer.AddClass("icon-Starred");
                }
                else
                {
                    iFavouritedBadgeContainer.RemoveClass("icon-Starred");
                }
            }
            else
            {
                iFavouritedBadgeContainer.Visible = false;
            }

            // A datum with a Uri tag gets link styling; one without it gets disabled styling.
            // Exactly one of the two classes is kept.
            if (iMediaDatum[iAppTab.Network.TagManager.Audio.Uri] != null)
            {
                iContainer.AddClass("common-link");
                iContainer.RemoveClass("common-text-disabled");
            }
            else
            {
                iContainer.AddClass("common-text-disabled");
                iContainer.RemoveClass("common-link");
            }

            // Applies the manager's current selection to the rebound row. A row that is already
            // selected shows its actions unless edit mode is on.
            if (iSelectionManager.IsSelected(this) && !iEditMode)
            {
                ShowTrackActions();
            }
            else
            {
                HideTrackActions();
            }
        }
    }
}

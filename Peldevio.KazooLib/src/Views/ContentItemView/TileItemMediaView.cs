/*
 * Selectable tile for one media datum, showing artwork, title and artist labels, and a
 * track-actions widget. The widget's top-level buttons are visible only while the shared
 * IListSelectionManager holds this tile as selected. A click toggles selection only for a datum
 * with no Type entries, and every click then raises Clicked with the datum. SetContent rebinds the
 * tile to a new datum and resyncs the actions with the selection state, because selection is keyed
 * by SelectionId. Media endpoints with the TuneIn service id get a station-specific actions
 * widget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.Av;
using CyreTro.Av.Sc;
using CyreTro.Runner.Framework;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;
using Peldevio.KazooLib.Services;

namespace Peldevio.KazooLib.Views.ContentItemView
{
    public class TileItemMediaView : IViewControl, ISelectableListItem
    {
        /// <summary>
        /// Requested artwork size passed to Helper.GetArtwork.
        /// </summary>
        private const uint kImageSize = 200;
        private IMediaDatum iMediaDatum;
        private JContainer iContainer;
        private IObservableImageControl iArtworkImage;
        private ILabelControl iTitleLabel;
        private ILabelControl iArtistLabel;
        private IVisualControl iVisual;
        /// <summary>
        /// Stored for callers through Index; nothing inside this class reads it.
        /// </summary>
        private int iIndex;
        private readonly IPlaylistsController iPlaylists;
        private readonly IMediaEndpointFavouritesManager iFavouritesManager;
        private TrackActionsWidget iTrackActionsWidget;
        private readonly Action<IMediaDatum> iShowMetadata;
        private readonly JScroller iParentScroller;
        private readonly AppTab iAppTab;
        private IWatchable<IRoomController> iWatchableCurrentRoom;
        private IProxyMediaEndpoint iMediaEndpoint;
        private IListSelectionManager iSelectionManager;

        public TileItemMediaView(AppTab aAppTab,
            IWatchable<IRoomController> aWatchableCurrentRoom,
            IProxyMediaEndpoint aMediaEndpoint,
            IListSelectionManager aSelectionManager,
            IPlaylistsController aPlaylists,
			IMediaEndpointFavouritesManager aFavouritesManager,
			JScroller aParentScroller,
			Action<IMediaDatum> aShowMetadata)
        {
            iAppTab = aAppTab;
            iWatchableCurrentRoom = aWatchableCurrentRoom;
            iMediaEndpoint = aMediaEndpoint;
            iSelectionManager = aSelectionManager;
            iFavouritesManager = aFavouritesManager;
            iPlaylists = aPlaylists;
            iParentScroller = aParentScroller;
            iShowMetadata = aShowMetadata;
            CreateControls(iAppTab.TabHandler);
        }

        /// <summary>
        /// Builds the tile through the main constructor first, because the Title setter writes to
        /// iTitleLabel, which only exists after CreateControls.
        /// </summary>
        public TileItemMediaView(AppTab aAppTab,
            IWatchable<IRoomController> aWatchableCurrentRoom,
            ContentBrowser aContentBrowser,
            IProxyMediaEndpoint aMediaEndpoint,
            String aTitle,
            IListSelectionManager aSelectionManager,
            IPlaylistsController aPlaylists,
			IMediaEndpointFavouritesManager aFavouritesManager,
			JScroller aParentScroller,
			Action<IMediaDatum> aShowMetadata)
            : this(aAppTab, aWatchableCurrentRoom, aMediaEndpoint, aSelectionManager, aPlaylists, aFavouritesManager, aParentScroller, aShowMetadata)
        {
			Title = aTitle;
        }

        private void CreateControls(TabHandlers aHandlers)
        {
            iVisual = aHandlers.HandlerOhJ.CreateVisual();
            iContainer = aHandlers.HandlerOhJ.CreateContainer().WithClass("view-tile");

            IContainerControl artworkContainer = aHandlers.Handler.CreateContainer();
            iArtworkImage = iAppTab.ImageScheduler.CreateImage(Config.kDefaultAlbumImage).WithClass("view-tile-preview");
            iArtworkImage.Error += (_, __) =>
            {
                // Same guard as the other tiles: a failing error image is not retried, and an
                // empty Uri is ignored.
                if (iArtworkImage.Uri != Config.kDefaultErrorImage && !string.IsNullOrEmpty(iArtworkImage.Uri))
                {
                    UserLog.Instance.Write("Album tile view failed artwork request: " + iArtworkImage.Uri);
                    iArtworkImage.Uri = Config.kDefaultErrorImage;
                }
            };
            artworkContainer.Add(iArtworkImage);
            iContainer.Add(artworkContainer);

            iTitleLabel = aHandlers.HandlerOhJ.CreateVisualLabel(iVisual).WithClass("ellipsis view-tile-title common-text");
            iContainer.Add(iTitleLabel);

            iArtistLabel = aHandlers.HandlerOhJ.CreateVisualLabel(iVisual).WithClass("ellipsis view-tile-subtitle common-text");
            iContainer.Add(iArtistLabel);

			// Only the widget type depends on the endpoint id; both branches pass identical
			// arguments.
			if(iMediaEndpoint.Id == TuneInService.kServiceId)
			{
				iTrackActionsWidget = new TuneInStationTrackActionsWidget(
					iAppTab,
					iParentScroller,
					iMediaEndpoint,
					iWatchableCurrentRoom,
					iPlaylists,
					iFavouritesManager,
					true,
					aCssClass: "view-tile-track-actions", aFavouritesToggled: null,
					aShowDetailsView: iShowMetadata, aActionDisclosureShown: null,
					aActionCompleted: () =>
					{
						// When an action finishes, the tile's selection is cleared. The IsSelected
						// check means an unselected tile is left alone.
						if (iSelectionManager.IsSelected(this))
						{
							iSelectionManager.Deselect(this);
						}
					});
			}
			else
			{
				iTrackActionsWidget = new TrackActionsWidget(
					iAppTab,
					iParentScroller,
					iMediaEndpoint,
					iWatchableCurrentRoom,
					iPlaylists,
					iFavouritesManager,
					true,
					aCssClass: "view-tile-track-actions", aFavouritesToggled: null,
					aShowDetailsView: iShowMetadata, aActionDisclosureShown: null,
					aActionCompleted: () =>
					{
						if (iSelectionManager.IsSelected(this))
						{
							iSelectionManager.Deselect(this);
						}
					});
			}
			// Buttons start hidden and are shown only through Select or SetContent when the tile
			// is selected.
			iTrackActionsWidget.ToggleTopLevelButtonsVisibility(false);
			iContainer.Add(iTrackActionsWidget);
				
            iContainer.Vclick += (_, __) =>
            {
                // A null datum, or one with any Type entries, skips the selection toggle but still
                // raises Clicked. For example, a datum whose Type is empty toggles between
                // selected and deselected on each click.
                if(iMediaDatum != null && !iMediaDatum.Type.Any())
                {
                    if(iSelectionManager.IsSelected(this))
                    {
                        iSelectionManager.Deselect(this);
                    }
                    else
                    {
                        iSelectionManager.Select(this);
                    }
                }

                // Raised after the toggle, so handlers see the updated selection state. Only Datum
                // is set in the event args.
                if(Clicked != null)
                    Clicked(this, new IndexedMediaDatumEventArgs { Datum = iMediaDatum });
            };
        }

        public string Title
        {
            get { return iTitleLabel.Text; }
            set {
                // Batches the label change into one visual update.
                iVisual.BeginUpdate();
                iTitleLabel.Text = value;
                iVisual.EndUpdate();
            }
        }

        public event EventHandler<IndexedMediaDatumEventArgs> Clicked;

		private void ShowTrackActions()
		{
			iTrackActionsWidget.ToggleTopLevelButtonsVisibility(true);
		}

		private void HideTrackActions()
		{
			iTrackActionsWidget.ToggleTopLevelButtonsVisibility(false);
		}
					
        #region ISongItemMediaView implementation

        public void SetContent(IMediaDatum aData)
        {
            iVisual.BeginUpdate();
            iMediaDatum = aData;

            // The widget always receives a one-element list holding just this tile's datum.
            iTrackActionsWidget.SetMediaDatums(new List<IMediaDatum> { iMediaDatum }, false);
			iArtworkImage.Uri = Helper.GetArtwork(iAppTab.Network, iAppTab.Log, aData, kImageSize, Config.kDefaultAlbumImage);

			string title = Helper.GetTitle(iAppTab.Network, aData);

            // A null title is also shown as an empty label.
            if (!string.IsNullOrEmpty(title))
            {
                iTitleLabel.Text = title;
            }
            else
            {
                iTitleLabel.Text = "";
            }

			string artist = string.Empty;

			// Artist takes priority over AlbumArtist. Only the presence of the tag is checked, so
			// a present tag with a null Value gives a null artist, which the check below turns
			// into an empty label.
			if(aData.Metadata[iAppTab.Network.TagManager.Audio.Artist] != null)
			{
				artist = aData.Metadata[iAppTab.Network.TagManager.Audio.Artist].Value;
			}
			else if (aData.Metadata[iAppTab.Network.TagManager.Audio.AlbumArtist] != null)
			{
				artist = aData.Metadata[iAppTab.Network.TagManager.Audio.AlbumArtist].Value;
            }

			// The artist is hidden when it repeats the title. For example, title "Radio X" with
			// artist "Radio X" shows an empty subtitle.
			if (!string.IsNullOrEmpty(artist) && artist != title)
			{
				iArtistLabel.Text = artist;
			}
			else
			{
				iArtistLabel.Text = "";
			}

			iVisual.EndUpdate();

            // Done after EndUpdate: a reused tile may now hold a datum whose SelectionId is
            // selected, or not, so the actions visibility is resynced here.
            if (iSelectionManager.IsSelected(this))
            {
                ShowTrackActions();
            }
            else
            {
                HideTrackActions();
            }
        }

        public IMediaDatum Content
        {
            get { return iMediaDatum; }
        }

        #endregion

        #region IMediaDatumContentControl implementation

        public string Id { get { return Container.Id; } }

        public int Index { get { return iIndex; } set { iIndex = value; } }

        public IContainerControl Container { get { return iContainer; } }

        public void Dispose()
        {
			// Hides the action buttons before the container is torn down.
			HideTrackActions();
			iContainer.Dispose();
        }

        #endregion
        #region ISelectableListItem implementation

        public void Deselect()
        {
            HideTrackActions();
        }

        public void Select()
        {
            ShowTrackActions();
        }

        /// <summary>
        /// Fallback order: the title label text when there is no datum, then the datum Id, then the
        /// Audio.Title tag value, otherwise null. For example, a datum with a null Id and a Title
        /// tag "Song" yields "Song".
        /// </summary>
        public string SelectionId { 
            get 
            {
                if(iMediaDatum == null)
                {
                    return iTitleLabel.Text;
                }
                
                if(iMediaDatum.Id != null)
                {
                    return iMediaDatum.Id;
                }

                if(iMediaDatum.Metadata[iAppTab.Network.TagManager.Audio.Title] != null)
                {
                   return iMediaDatum.Metadata[iAppTab.Network.TagManager.Audio.Title].Value;
                }

                return null;
            } 
        }

        #endregion
    }

}

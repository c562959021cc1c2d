/*
 * Builds the full now-playing screen as a split layout. Album artwork sits on the left. The right
 * holds the track text, a favourite star, previous, play and next buttons, a volume popover, a
 * seek slider with time labels and an up-next list. A "Searching for room..." placeholder fills
 * the screen while no room is set. Five bindings and two widgets tie these controls to a room
 * controller, and SetRoom rebinds them all and switches between layout and placeholder.
 * InfoBinding pushes the text and metadata back into this view through the IInfoControl setters.
 * The metadata becomes a datum that drives the star, which is re-evaluated whenever the favourites
 * manager reports a change.
 */
using System;

using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.Runner.Framework;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views
{
    internal class NowPlayingView : IControl, IDisposable, InfoBinding.IInfoControl
    {
        /// <summary>
        /// Passed as the size argument to ArtworkBinding.
        /// </summary>
        private const uint kImageSize = 0;
        /// <summary>
        /// Outermost element. Id reports its id, and Dispose disposes it last.
        /// </summary>
        private readonly CyreTro.Os.App.IContainerControl iContainer;

        private readonly NoDataWidget iNoDataWidget;
        private readonly UpNextWidget iUpNextWidget;
        private readonly VolumeButtonWidget iVolumeButtonWidget;

        private readonly IControlBinding iArtworkBinding;
        private readonly IControlBinding iInfoBinding;
        private readonly IControlBinding iTransportBinding;
        private readonly IControlBinding iTickerBinding;
        private readonly IControlBinding iTimeBinding;

        private CyreTro.Org.JContainer iArtworkContainer;
        /// <summary>
        /// Holds the left and right halves. SetRoom hides it whenever the placeholder is shown.
        /// </summary>
        private CyreTro.Os.App.IContainerControl iInnerContainer;

        private CyreTro.Os.App.IContainerControl iInner;
        private CyreTro.Os.App.IContainerControl iControls;

        private CyreTro.Org.JImage iArtwork;

        private CyreTro.Os.App.ILabelControl iLabelHeading;
        private CyreTro.Os.App.ILabelControl iLabelSubHeading;
        private CyreTro.Os.App.ILabelControl iLabelSubHeading2;
        private CyreTro.Os.App.ILabelControl iLabelQuality;

        private CyreTro.Org.ISlider iTicker;

        private CyreTro.Os.App.ILabelControl iSecondsLabel;
        private CyreTro.Os.App.ILabelControl iDurationLabel;

        private CyreTro.Org.JPosition iArtworkPosition;

        private IMediaEndpointFavouritesManager iFavouritesManager;
        private CyreTro.Os.App.IContainerControl iFavouritedButtonContainer;
        private readonly CyreTro.Org.JButton iFavouritedButton;
        /// <summary>
        /// Last datum handed to SetDatum, or null when there is no metadata. Both the star click
        /// and FavouritesChanged reuse it.
        /// </summary>
        private IMediaDatum iMediaDatum;

        /// <summary>
        /// Raised from the artwork click handler, with this view as sender.
        /// </summary>
        public event EventHandler<EventArgs> Hide;

        public NowPlayingView(AppTab aAppTab, IMediaEndpointFavouritesManager aFavouritesManager)
        {
            iContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("full-height");

            iFavouritesManager = aFavouritesManager;
            // Removed again in Dispose. Otherwise the manager would keep calling SetDatum on a
            // disposed view.
            iFavouritesManager.EventFavouritesChanged += FavouritesChanged;

            var left = aAppTab.TabHandler.Handler.CreateContainer().WithClass("split-left");
            var right = aAppTab.TabHandler.Handler.CreateContainer().WithClass("split-right");

            iInnerContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("split");
            iInnerContainer.Add(left);
            iInnerContainer.Add(right);
            iContainer.Add(iInnerContainer);

            iNoDataWidget = new NoDataWidget(aAppTab.TabHandler, "Searching for room...");
            iContainer.Add(iNoDataWidget);
            // Starts hidden. From here on only SetRoom changes it.
            iNoDataWidget.Container.Visible = false;

            var transportControls = aAppTab.TabHandler.Handler.CreateContainer().WithClass("nowplaying-full-transportcontainer");
            iControls = aAppTab.TabHandler.Handler.CreateContainer().WithClass("view-menu");

            var transportButtonRight = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("view-menu-item");
            var skipForward = aAppTab.TabHandler.HandlerOhJ.CreateButton(string.Empty).WithClass("common-link icon-Fast-Forward view-menu-item-icon nowplaying-full-next");
            transportButtonRight.Add(skipForward);

            var transportButtonMiddle = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("view-menu-item");
            // The play button starts with the Stop icon class and is handed to TransportBinding
            // along with the skip buttons.
            var play = aAppTab.TabHandler.HandlerOhJ.CreateButton(string.Empty).WithClass("common-link icon-Stop view-menu-item-icon nowplaying-full-play");
            transportButtonMiddle.Add(play);

            var transportButtonLeft = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("view-menu-item");
            var skipBackwards = aAppTab.TabHandler.HandlerOhJ.CreateButton(string.Empty).WithClass("common-link view-menu-item-icon icon-Rewind nowplaying-full-prev");
            transportButtonLeft.Add(skipBackwards);

            iVolumeButtonWidget = new VolumeButtonWidget(aAppTab, ePopoverDirection.MiddleRight, false, "volume-indicator-view");



            // favourite button stuff
            iFavouritedButtonContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("nowplaying-full-favourites");
            iFavouritedButton = aAppTab.TabHandler.HandlerOhJ.CreateButton(string.Empty).WithClass("common-link");
            // The star stays hidden and disabled until SetDatum sees a datum the manager can
            // favourite.
            iFavouritedButton.Disabled = true;
            iFavouritedButtonContainer.Visible = false;
            // Asks the manager to set the opposite of the current favourited state for
            // iMediaDatum. The completion callback does nothing, so the icon only changes when the
            // manager raises EventFavouritesChanged and SetDatum runs again.
            iFavouritedButton.Vclick += (s, e) => iFavouritesManager.ToggleFavourited(
                iMediaDatum,
                !iFavouritesManager.IsFavourited(iMediaDatum),
                () =>
                {
                });
            iFavouritedButtonContainer.Add(iFavouritedButton);



            // Added in the order previous, play, next, then volume.
            iControls.Add(transportButtonLeft);
            iControls.Add(transportButtonMiddle);
            iControls.Add(transportButtonRight);
            iControls.Add(iVolumeButtonWidget);
            transportControls.Add(iControls);

            var title = aAppTab.TabHandler.Handler.CreateContainer().WithClass("nowplaying-full-title common-text common-text-strong ellipsis text-center");
            // The labels start empty and are filled by the Title, Subtitle1, Subtitle2 and Quality
            // setters.
            iLabelHeading = aAppTab.TabHandler.Handler.CreateLabel("");
            title.Add(iLabelHeading);

            var subtitle = aAppTab.TabHandler.Handler.CreateContainer().WithClass("nowplaying-full-subtitle common-text ellipsis text-center");
            iLabelSubHeading = aAppTab.TabHandler.Handler.CreateLabel("");
            subtitle.Add(iLabelSubHeading);

            var subtitle2 = aAppTab.TabHandler.Handler.CreateContainer().WithClass("nowplaying-full-subtitle common-text ellipsis text-center");
            iLabelSubHeading2 = aAppTab.TabHandler.Handler.CreateLabel("");
            subtitle2.Add(iLabelSubHeading2);

            var quality = aAppTab.TabHandler.Handler.CreateContainer().WithClass("nowplaying-full-quality common-text text-center");
            iLabelQuality = aAppTab.TabHandler.Handler.CreateLabel("");
            quality.Add(iLabelQuality);


            var preview = aAppTab.TabHandler.Handler.CreateContainer().WithClass("nowplaying-full-preview queue nowplaying-full-action-queue");
            var playinfo = aAppTab.TabHandler.Handler.CreateContainer().WithClass("nowplaying-full-preview-playinfo");
            playinfo.Add(title);
            playinfo.Add(subtitle);
            playinfo.Add(subtitle2);
            playinfo.Add(quality);

            preview.Add(playinfo);

            // The star goes inside the preview block, after the play info.
            preview.Add(iFavouritedButtonContainer);
            iInner = aAppTab.TabHandler.Handler.CreateContainer();
            iInner.Add(preview);
            iInner.Add(transportControls);

            // Song Slider
            iTicker = aAppTab.TabHandler.HandlerOhJ.CreateSlider(new JSliderOptions { Value = 50 }).WithClass("nowplaying-full-ticker common-background-strong");

            var immcontainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("nowplaying-dialog-ticker");
            immcontainer.Add(iTicker);

            iSecondsLabel = aAppTab.TabHandler.Handler.CreateLabel("").WithClass("nowplaying-dialog-seconds common-text");
            immcontainer.Add(iSecondsLabel);

            iDurationLabel = aAppTab.TabHandler.Handler.CreateLabel("").WithClass("nowplaying-dialog-duration common-text");
            immcontainer.Add(iDurationLabel);

            iInner.Add(immcontainer);

            iUpNextWidget = new UpNextWidget(aAppTab);
            iInner.Add(iUpNextWidget);

            var nowPlaying = aAppTab.TabHandler.Handler.CreateContainer().WithClass("nowplaying-full ohjunselectable");
            nowPlaying.Add(iInner);
            var rightInner = aAppTab.TabHandler.Handler.CreateContainer();
            rightInner.Add(nowPlaying);
            right.Add(rightInner);

            iArtworkContainer = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("full-height nowplayingfullview-preview");
            iArtwork = aAppTab.TabHandler.HandlerOhJ.CreateImage(Config.kDefaultAlbumImage);
            // Hide is raised only if someone has subscribed and the volume dialog is closed. A
            // click on the artwork while that dialog is open leaves the view as it is.
            iArtwork.Vclick += (s, e) =>
            {
                if (Hide != null)
                {
                    if (!iVolumeButtonWidget.Dialog.IsOpen)
                    {
                        Hide(this, new EventArgs());
                    }
                }
            };
            iArtwork.Error += (s, e) =>
            {
                // The image request may fail, so log it and show a placeholder instead.
                if (iArtwork.Uri != Config.kDefaultErrorImage && !String.IsNullOrEmpty(iArtwork.Uri))
                {
                    string log = "Now Playing Details failed artwork request: " + iArtwork.Uri;
                    UserLog.Instance.Write(log);
                    iArtwork.Uri = Config.kDefaultErrorImage;
                }
            };

            left.AddClass("nowplayingfullview-left");
            iArtworkContainer.Add(iArtwork);
            left.Add(iArtworkContainer);
            iArtworkBinding = new ArtworkBinding(aAppTab, iArtwork, Config.kDefaultAlbumImage, kImageSize);
            // Recomputes the artwork's position against its container on window resize.
            iArtworkPosition = aAppTab.TabHandler.HandlerOhJ.CreatePosition(iArtwork, iArtworkContainer, new JPositionOptions() { RefreshOnWindowResize = true, PositioningType = ePositioningType.DimensionsChange });

            // Receives this view as its IInfoControl, so it is the caller of the setters in the
            // IInfoControl region.
            iInfoBinding = new InfoBinding(aAppTab, this);
            iTransportBinding = new TransportBinding(skipForward, skipBackwards, play);
            iTickerBinding = new TickerBinding(iTicker);
            iTimeBinding = new TimeBinding(iSecondsLabel, iDurationLabel);
        }

        /// <summary>
        /// A change in the manager may alter whether the current datum can be favourited or is
        /// favourited. Rerunning SetDatum with the same datum redraws the star, or keeps it hidden
        /// when the datum is null.
        /// </summary>
        private void FavouritesChanged(object sender, EventArgs args)
        {
            SetDatum(iMediaDatum);
        }

        /// <summary>
        /// The room is let go first, so no binding outlives its controller. The volume and up-next
        /// widgets are detached before the container is disposed; the favourites handler is removed
        /// before the bindings.
        /// </summary>
        public void Dispose()
        {
            SetRoom(null);
            iControls.FindAndRemoveChild(iVolumeButtonWidget);
            iInner.FindAndRemoveChild(iUpNextWidget);

            iFavouritesManager.EventFavouritesChanged -= FavouritesChanged;

            iArtworkPosition.Dispose();
            iArtworkBinding.Dispose();
            iInfoBinding.Dispose();
            iTransportBinding.Dispose();
            iTickerBinding.Dispose();
            iTimeBinding.Dispose();

            // Disposed only after every binding and the position helper have been released.
            iContainer.Dispose();
        }

        public string Id
        {
            get
            {
                return iContainer.Id;
            }
        }

        /// <summary>
        /// The widgets are unbound before any rebinding, so none stays attached to the previous
        /// room. Passing null goes through every SetRoom call as well. For example, SetRoom(null)
        /// hides the split layout and shows the "Searching for room..." placeholder, while a
        /// non-null controller reverses both.
        /// </summary>
        public void SetRoom(IRoomController aRoomController)
        {
            iUpNextWidget.Unbind();
            iVolumeButtonWidget.UnBind();
            iArtworkBinding.SetRoom(aRoomController);
            iInfoBinding.SetRoom(aRoomController);
            iTransportBinding.SetRoom(aRoomController);
            iTickerBinding.SetRoom(aRoomController);
            iTimeBinding.SetRoom(aRoomController);
            iUpNextWidget.SetRoom(aRoomController);
            iVolumeButtonWidget.SetRoom(aRoomController);

            if (aRoomController != null)
            {
                iInnerContainer.Visible = true;
                iNoDataWidget.Container.Visible = false;
            }
            else
            {
                iInnerContainer.Visible = false;
                iNoDataWidget.Container.Visible = true;
            }
        }

        #region IInfoControl implementation
        /// <summary>
        /// Null and empty both become string.Empty, so the label never receives null. Quality, by
        /// contrast, passes value through unchanged.
        /// </summary>
        public string Title { set { iLabelHeading.Text = (string.IsNullOrEmpty(value) ? string.Empty : value); } }
        public string Subtitle1 { set { iLabelSubHeading.Text = (string.IsNullOrEmpty(value) ? string.Empty : value); } }
        public string Subtitle2 { set { iLabelSubHeading2.Text = (string.IsNullOrEmpty(value) ? string.Empty : value); } }
        public string Quality { set { iLabelQuality.Text = value; } }

        /// <summary>
        /// Copies each key and value pair into a fresh MediaDatum built from an empty string and an
        /// empty tag array. Null metadata calls SetDatum(null), which hides and disables the star.
        /// </summary>
        public IMediaMetadata Metadata
        {
            set
            {
                if (value != null)
                {
                    var md = new MediaDatum(string.Empty, new ITag[0]);
                    foreach (var tvPair in value)
                    {
                        md.Add(tvPair.Key, tvPair.Value);
                    }
                    SetDatum(md);
                }
                else
                {
                    SetDatum(null);
                }
            }
        }

        /// <summary>
        /// Visibility and enablement both require a non-null datum that CanFavourite accepts. Both
        /// icon classes are removed first, so at most one remains afterwards. For example, a
        /// favouritable datum that is already favourited gives a visible, enabled button with
        /// icon-Starred. A datum the manager cannot favourite gives a hidden, disabled button with
        /// no icon class.
        /// </summary>
        private void SetDatum(IMediaDatum aMediaDatum)
        {
            iFavouritedButtonContainer.Visible = aMediaDatum != null && iFavouritesManager.CanFavourite(aMediaDatum);
            iFavouritedButton.Disabled = aMediaDatum == null || !iFavouritesManager.CanFavourite(aMediaDatum);

            // Stored before the icon is chosen, and it is the value the click handler and
            // FavouritesChanged use next.
            iMediaDatum = aMediaDatum;
            
            iFavouritedButton.RemoveClass("icon-Starred");
            iFavouritedButton.RemoveClass("icon-Star");
            if (iMediaDatum != null && iFavouritesManager.CanFavourite(iMediaDatum))
            {
                if (iFavouritesManager.IsFavourited(iMediaDatum))
                {
                    iFavouritedButton.AddClass("icon-Starred");
                }
                else
                {
                    iFavouritedButton.AddClass("icon-Star");
                }
            }
        }
        #endregion
    }
}

/*
 * Builds a panel for grouping the current room with others. It has a header with now-playing
 * artwork, title and subtitle, a scrollable list of candidate rooms, and a "No rooms found"
 * message. The constructor builds the controls, a room controller and a room adapter, then joins
 * the current room so that its removal disposes the widget and calls the supplied callback. Open
 * creates the room list binding and the artwork and info bindings. The info binding writes Title
 * and Subtitle1 back through IInfoControl. Dispose expects Open to have run, since it disposes the
 * bindings Open creates.
 */
using System;
using System.Linq;

using CyreTro.Os.App;
using CyreTro.Org;

using Peldevio.KazooLib.Lib;
using static Peldevio.KazooLib.Lib.InfoBinding;

using ohOs;
using CyreTro.Runner.Framework;

namespace Peldevio.KazooLib.Widgets
{
    public class ZoneWidget : IControl, IInfoControl
    {
        /// <summary>
        /// Image size handed to the artwork binding.
        /// </summary>
        const uint kImageSize = 100;

        readonly ZoneRoomAdapter iZoneSendersRoomAdapter;
        readonly RoomController iRoomController;

        IContainerControl iContainer;
        ModeratedBindingOrdered<IStandardRoom> iRoomsBinding;
        JScroller iRoomSelectScroller;

        TabHandlers iHandlers;

        IStandardRoom iCurrentGroupRoom;

        IContainerControl iScrollerContents;
        AppTab iAppTab;
        NoDataWidget iNoDataWidget;
        IContainerControl iNoDataContainer;
        IContainerControl iArtworkContainer;
        IObservableImageControl iArtwork;
        ILabelControl iLabelHeading;
        ILabelControl iLabelSubHeading;

        IControlBinding iArtworkBinding;
        IControlBinding iInfoBinding;

        Action iRoomRemoved;

        public ZoneWidget(AppTab aAppTab, IStandardRoom aCurrentGroupRoom, Rooms aRooms, Action aRoomRemoved, ohLog.ILog aLog)
        {
            iAppTab = aAppTab;
            iHandlers = aAppTab.TabHandler;
            iCurrentGroupRoom = aCurrentGroupRoom;
            iRoomRemoved = aRoomRemoved;

            CreateControls();

            iRoomController = new RoomController(aRooms.House, aCurrentGroupRoom, aLog);

            // The adapter takes its room list from the house's available rooms, relative to the
            // current group room.
            iZoneSendersRoomAdapter = new ZoneRoomAdapter(aCurrentGroupRoom, aRooms.House.RoomsAvailable, new ZoneRoomAdapter.WatcherFactoryReceiver());

            ((IJoinable)aCurrentGroupRoom).Join(RoomRemoved);
        }

        /// <summary>
        /// Dispose runs before the callback, so the widget has already unjoined and released its
        /// bindings by the time the owner is notified.
        /// </summary>
        private void RoomRemoved()
        {
            Dispose();
            iRoomRemoved();
        }

        private void CreateControls()
        {
            // Container
            iContainer = iHandlers.Handler.CreateContainer().WithClass("zone-widget full-height");

            // The top region is fixed at 230px for the headers, artwork and now-playing text. The
            // middle region holds both the no-data container and the scroller. Init is called only
            // after every child has been added.
            JBorderLayout layout = iHandlers.HandlerOhJ.CreateBorderLayout(new JBorderLayoutOptions() { TopHeight = "230px" });

            iNoDataContainer = iHandlers.Handler.CreateContainer();
            iNoDataWidget = new NoDataWidget(iHandlers, "No rooms found");
            iNoDataContainer.Add(iNoDataWidget);

            layout.Middle.Add(iNoDataContainer);

            // Header
            layout.Top.Add(iHandlers.Handler.CreateLabel("Selected rooms will play:").WithClass("zone-widget-header common-text common-text-strong"));

            IContainerControl headerNowPlayingContainer = iHandlers.Handler.CreateContainer().WithClass("artwork-container");

            iArtworkContainer = iHandlers.Handler.CreateContainer().WithClass("artwork");
            iArtwork = iHandlers.HandlerOhJ.CreateImage(Config.kDefaultErrorImage);
            // On a failed load the image falls back to the error image. The check against that URI
            // stops a loop if the fallback itself fails, and empty URIs are neither logged nor
            // replaced.
            iArtwork.Error += (s, e) =>
            {
                if (iArtwork.Uri != Config.kDefaultErrorImage && !string.IsNullOrEmpty(iArtwork.Uri))
                {
                    UserLog.Instance.Write(string.Format("Now Playing failed artwork request: {0}", iArtwork.Uri));
                    iArtwork.Uri = Config.kDefaultErrorImage;
                }
            };
            iArtworkContainer.Add(iArtwork);

            headerNowPlayingContainer.Add(iArtworkContainer);

            layout.Top.Add(headerNowPlayingContainer);

            IContainerControl queuePlayInfo = iHandlers.Handler.CreateContainer().WithClass("queue-playinfo");

            iLabelHeading = iHandlers.Handler.CreateLabel("").WithClass("zone-widget-nowplaying-title common-text common-text-strong ellipsis");
            queuePlayInfo.Add(iLabelHeading);

            iLabelSubHeading = iHandlers.Handler.CreateLabel("").WithClass("zone-widget-nowplaying-subtitle common-text ellipsis");
            queuePlayInfo.Add(iLabelSubHeading);

            // Do not know why but had to put this label under here. Placing it above the artwork causes it to be overlaid by the artwork (regardless if artwork has alpha set to 0)
            layout.Top.Add(queuePlayInfo);

            layout.Top.Add(
                iHandlers.Handler.CreateLabel(string.Format("Group {0} with...", iCurrentGroupRoom.Name))
                .WithClass("zone-widget-header common-text common-text-strong"));

            // Scroller

            iRoomSelectScroller =
                iHandlers.HandlerOhJ.CreateScroller(new JScrollerOptions())
                    .WithClass("zone-widget-scroller");

            // Contents
            iScrollerContents = iHandlers.Handler.CreateContainer().WithClass("view-list-alternating");

            iRoomSelectScroller.Add(iScrollerContents);

            layout.Middle.Add(iRoomSelectScroller);

            iContainer.Add(layout);

            layout.Init();
        }

        /// <summary>
        /// A room binding left from an earlier Open is disposed before a new one is built.
        /// </summary>
        public void Open()
        {
            if (iRoomsBinding != null)
            {
                iRoomsBinding.Dispose();
                iRoomsBinding = null;
            }

            iRoomsBinding =
                new ModeratedBindingOrdered<IStandardRoom>(
                    iZoneSendersRoomAdapter,
                    iScrollerContents,
                    standardRoom =>
                    {
                        // Creating any item means there is at least one room, so the list replaces
                        // the no-data message.
                        iNoDataContainer.Visible = false;
                        iRoomSelectScroller.Visible = true;

                        return new ZoneItemWidget(iAppTab, iCurrentGroupRoom, standardRoom);
                    },
                    () =>
                    {
                        // Runs after each moderated batch of changes. It swaps between the no-data
                        // message and the scroller depending on whether the adapter has any rooms,
                        // changing visibility only when the state differs, then refreshes the
                        // scroller.
                        if (!iZoneSendersRoomAdapter.Values.Any())
                        {
                            if (!iNoDataContainer.Visible)
                            {
                                iRoomSelectScroller.Visible = false;
                                iNoDataContainer.Visible = true;
                            }
                        }
                        else
                        {
                            if (iNoDataContainer.Visible)
                            {
                                iNoDataContainer.Visible = false;
                                iRoomSelectScroller.Visible = true;
                            }
                        }

                        iRoomSelectScroller.Refresh();
                    },
                    Config.kDefaultModeratedTimeout
                );

            iArtworkBinding = new ArtworkBinding(iAppTab, iArtwork, Config.kDefaultAlbumImage, kImageSize);
            iArtworkBinding.SetRoom(iRoomController);

            // The widget itself is the info target, so the binding's title updates land in the
            // Title and Subtitle1 setters.
            iInfoBinding = new InfoBinding(iAppTab, this);
            iInfoBinding.SetRoom(iRoomController);
        }

        public int ScrollPosition
        {
            get { return iRoomSelectScroller.Position; }
        }

        public IContainerControl Container
        {
            get { return iContainer; }
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        /// <summary>
        /// A room removal and an external caller can both reach Dispose; the flag makes the second
        /// call do nothing.
        /// </summary>
        bool iDisposed = false;
        public void Dispose()
        {
            if (!iDisposed)
            {
                if (iRoomsBinding != null)
                {
                    iRoomsBinding.Dispose();
                    iRoomsBinding = null;
                }

                ((IJoinable)iCurrentGroupRoom).Unjoin(RoomRemoved);

                // Disposing the container releases the layout, scroller and labels built in
                // CreateControls.
                iContainer.Dispose();

                iZoneSendersRoomAdapter.Dispose();

                iArtworkBinding.Dispose();
                iInfoBinding.Dispose();

                iRoomController.Dispose();

                iDisposed = true;
            }
        }

        public string Title
        {
            set
            {
                // Null is shown as an empty string.
                iLabelHeading.Text = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        public string Subtitle1
        {
            set
            {
                // Same null handling as Title.
                iLabelSubHeading.Text = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        public string Subtitle2
        {
            set
            {

            }
        }
        public string Quality
        {
            set
            {

            }
        }

        public IMediaMetadata Metadata
        {
            set
            {

            }
        }
    }
}

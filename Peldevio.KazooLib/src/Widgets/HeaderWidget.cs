/*
 * Builds the app header as a three-column border layout: the home button and room selector on the
 * left, the now-playing widget in the middle, and volume and transport controls on the right.
 * SetRoom passes the current room to every child widget and rebuilds the satellite-count binding
 * each time. SetRooms stores the room list and re-applies the current room if there is one.
 * Clicking the room label toggles a RoomSelectWidget popover, which is created on demand and
 * disposed when it closes. Home raises its event once and then stays disabled until EnableHome is
 * called.
 */
using System;
using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets.RoomSelect;
using ohLog;

namespace Peldevio.KazooLib.Widgets
{
    public class HeaderWidget : IControl, IDisposable
    {
        readonly AppTab iAppTab;
        readonly TabHandlers iHandlers;
        readonly IPlatformRunnerOptions iPlatformRunnerOptions;
        readonly ILog iLog;

        JBorderLayout iContainer;
        Rooms iRooms;
        /// <summary>
        /// Last room passed to SetRoom. While it is null, the room option binding writes the label,
        /// and SetRooms only stores the list.
        /// </summary>
        IRoomController iCurrentRoom;

        JButton iRoomSelectLabel;
        JContainer iHomeContainer;
        ILabelControl iHomeContainerIcon;
        SpinnerWidget iSpinnerWidget;
        RoomSelectWidget iRoomSelectWidget;
        StaticZoneWidget iStaticZoneWidget;

        public event EventHandler<EventArgs> Home;
        public event EventHandler<EventArgs> NowPlayingClicked;

        Binding<bool> iActiveBinding;
        Binding<string> iRoomOptionBinding;
        /// <summary>
        /// Watches the current room's satellites. It is replaced on every SetRoom through Unbind.
        /// </summary>
        SimpleBindingOrdered<IStandardRoom> iHasSubZoneBinding;

        VolumeButtonWidget iVolumeButtonWidget;
        NowPlayingHeaderWidget iNowPlayingWidget;
        TransportControlsWidget iTransportControlsWidget;

        public HeaderWidget(AppTab aAppTab, IPlatformRunnerOptions aPlatformRunnerOptions, ILog aLog)
        {
            iAppTab = aAppTab;
            iHandlers = aAppTab.TabHandler;
            iPlatformRunnerOptions = aPlatformRunnerOptions;
            iLog = aLog;
            CreateControls();
        }

        void CreateControls()
        {
            // The left and right columns are fixed at 270px each, so the middle column takes
            // whatever width is left.
            iContainer = iHandlers
                .HandlerOhJ
                .CreateBorderLayout(new JBorderLayoutOptions
                {
                    LeftWidth = "270px",
                    RightWidth = "270px"
                })
                .WithClass("view-header view-header-shadow");

            IContainerControl leftContainer = iHandlers.Handler.CreateContainer();
            iContainer.Left.Add(leftContainer);

            iHomeContainer = iHandlers.HandlerOhJ
                .CreateContainer()
                .WithClass(
                    "header-widget-icon-container common-link left disabled text-center");
            iHomeContainerIcon = iHandlers
                .HandlerOhJ
                .CreateLabel(string.Empty)
                .WithClass(
                    "header-widget-icon icon-Home header-widget-icon-container-disabled header-home-icon");
            // Home starts disabled. The click handler checks Disabled, so clicks do nothing until
            // EnableHome clears it.
            DisableHome();
            iHomeContainer.Add(iHomeContainerIcon);
            iHomeContainer.Vclick += (s, e) =>
                {
                    if (iHomeContainer.Disabled == false)
                    {
                        // Disabling before raising Home means a repeated click cannot raise it a
                        // second time until EnableHome is called again.
                        DisableHome();

                        if (Home != null)
                        {
                            Home(this, new EventArgs());
                        }
                    }
                };

            JContainer roomSelectContainer = iHandlers
                .HandlerOhJ
                .CreateContainer()
                .WithClass("header-widget-container left header-widget-room");
            iRoomSelectLabel = iHandlers
                .HandlerOhJ
                .CreateButton("Searching for room...")
                .WithClass("header-widget-text ellipsis header-widget-room-text common-link");
            iSpinnerWidget = new SpinnerWidget(iAppTab.TabHandler, "spinner-sm header-widget-icon-pending", false);

            roomSelectContainer.Add(iRoomSelectLabel);
            roomSelectContainer.Add(iSpinnerWidget);

            iStaticZoneWidget = new StaticZoneWidget(iAppTab);
            // Stays hidden until the satellite binding set up in SetRoom reports a count above
            // zero.
            iStaticZoneWidget.Container.Visible = false;
            iStaticZoneWidget.Container.AddClass("header-widget-icon-container common-link right");

            leftContainer.Add(iHomeContainer);
            leftContainer.Add(roomSelectContainer);
            roomSelectContainer.Add(iStaticZoneWidget);

            // The label acts as a toggle: the first click creates and opens the popover, and the
            // next click closes and disposes it.
            iRoomSelectLabel.Vclick += (s, e) =>
                {
                    if (iRoomSelectWidget == null)
                    {
                        roomSelectContainer.AddClass("header-widget-container-selected");
                        // pass container so that the popover can be positioned dynamically
                        iRoomSelectWidget = new RoomSelectWidget(iAppTab, roomSelectContainer, iLog);
                        iContainer.Add(iRoomSelectWidget);
                        // SetRooms and SetRoom only store values on the popover, and its list is
                        // built in the dialog's Open handler, so both calls must come before
                        // OpenDialog.
                        iRoomSelectWidget.SetRooms(iRooms);
                        iRoomSelectWidget.SetRoom(iCurrentRoom);
                        iRoomSelectWidget.Container.OpenDialog();
                        // Closing from inside the popover, for example by choosing a room, ends
                        // here. Clearing the field lets the next click build a fresh widget.
                        iRoomSelectWidget.Container.Close += (se, ev) =>
                            {
                                roomSelectContainer.RemoveClass("header-widget-container-selected");
                                iRoomSelectWidget.Dispose();
                                iRoomSelectWidget = null;
                            };
                    }
                    else
                    {
                        roomSelectContainer.RemoveClass("header-widget-container-selected");
                        iRoomSelectWidget.Container.CloseDialog();
                        iRoomSelectWidget.Dispose();
                        iRoomSelectWidget = null;
                    }
                };

            // The label shows the watched room option name only while no room controller is set,
            // so a name written by SetRoom is never overwritten.
            iRoomOptionBinding = new Binding<string>(iPlatformRunnerOptions.WatchableRoomOption, (roomName =>
                {
                    if (iCurrentRoom == null)
                    {
                        iRoomSelectLabel.Text = roomName;
                    }
                }));

            iNowPlayingWidget = new NowPlayingHeaderWidget(iAppTab);
            iNowPlayingWidget.NowPlayingClicked += (s, e) =>
                {
                    if (NowPlayingClicked != null)
                    {
                        NowPlayingClicked(this, new EventArgs());
                    }
                };
            iContainer.Middle.Add(iNowPlayingWidget);

            IContainerControl rightContainer = iHandlers.Handler.CreateContainer().WithClass("header-widget-toolbar");
            iContainer.Right.Add(rightContainer);

            iVolumeButtonWidget = new VolumeButtonWidget(
                 iAppTab,
                ePopoverDirection.TopRight,
                false,
                "volume-header-indicator-view");
            rightContainer.Add(iVolumeButtonWidget);

            iTransportControlsWidget = new TransportControlsWidget(iAppTab);
            rightContainer.Add(iTransportControlsWidget);

            // Init runs once, after every child has been added to the layout.
            iContainer.Init();
        }

        public void EnableHome()
        {
            iHomeContainer.Disabled = false;
            iHomeContainerIcon.RemoveClass("header-widget-icon-container-disabled");
        }

        void DisableHome()
        {
            iHomeContainer.Disabled = true;
            iHomeContainerIcon.AddClass("header-widget-icon-container-disabled");
        }

        /// <summary>
        /// Rebinds the header to a new room. Unbind drops the previous volume and satellite
        /// bindings first, and the satellite widget is hidden until the new binding reports. With a
        /// null room the spinner shows and the label keeps its old text. For a room with 2
        /// satellites, the callback gets count 2 and shows the widget. iCurrentRoom is assigned
        /// last.
        /// </summary>
        public void SetRoom(IRoomController aCurrentRoom)
        {
            Unbind();

            iStaticZoneWidget.Container.Visible = false;

            if (aCurrentRoom != null)
            {
                iRoomSelectLabel.Text = aCurrentRoom.Name;
                iSpinnerWidget.Visible = false;

                // Only the satellite count matters here; the widget is visible for any count above
                // zero.
                iHasSubZoneBinding = new SimpleBindingOrdered<IStandardRoom>(
                  aCurrentRoom.StandardRoom.Satellites,
                    count => { iStaticZoneWidget.Container.Visible = (count > 0); });
            }
            else
            {
                iSpinnerWidget.Visible = true;
            }

            iVolumeButtonWidget.SetRoom(aCurrentRoom);

            iStaticZoneWidget.SetRoom(aCurrentRoom);
            iNowPlayingWidget.SetRoom(aCurrentRoom);

            iTransportControlsWidget.SetRoom(aCurrentRoom);

            iCurrentRoom = aCurrentRoom;
        }

        /// <summary>
        /// When a room is already set, SetRoom runs again for it, which rebuilds every child
        /// binding. Otherwise the list is only stored for the next popover.
        /// </summary>
        public void SetRooms(Rooms aRooms)
        {
            iRooms = aRooms;
            if (iCurrentRoom != null)
            {
                SetRoom(iCurrentRoom);
            }
        }

        /// <summary>
        /// Releases the per-room bindings. It is safe to call repeatedly because each binding is
        /// null-checked and then cleared.
        /// </summary>
        void Unbind()
        {
            iVolumeButtonWidget.UnBind();

            if (iActiveBinding != null)
            {
                iActiveBinding.Dispose();
                iActiveBinding = null;
            }

            if (iHasSubZoneBinding != null)
            {
                iHasSubZoneBinding.Dispose();
                iHasSubZoneBinding = null;
            }
        }

        public IContainerControl Container
        {
            get { return iContainer; }
        }

        public string Id
        {
            get
            {
                return iContainer.Id;
            }
        }

        /// <summary>
        /// Unbind runs first, so the per-room bindings are released before the widgets they update
        /// are disposed.
        /// </summary>
        public void Dispose()
        {
            Unbind();
            iNowPlayingWidget.Dispose();
            iRoomOptionBinding.Dispose();
            iVolumeButtonWidget.Dispose();
            iContainer.Dispose();
        }
    }
}

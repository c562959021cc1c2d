/*
 * Shows a modal popover dialog that lists the house's rooms. The constructor creates only the
 * dialog shell and its arrow. The content is built on every Open and torn down on every Close, so
 * SetRooms must be called before the dialog opens. A moderated ordered binding makes one
 * RoomSelectItemWidget per room and, after updates, runs a callback that switches between the list
 * and a no-data message and fixes the scroll position. Clicking a row sets the current room
 * through Rooms and closes the dialog.
 */
using System;
using System.Linq;
using Peldevio.KazooLib.Lib;
using CyreTro.Os.App;
using CyreTro.Org;
using ohLog;

namespace Peldevio.KazooLib.Widgets.RoomSelect
{
    public class RoomSelectWidget : IControl, IDisposable
    {
        JDialog iContainer;
        TabHandlers iHandlers;
        Rooms iRooms;
        JScroller iRoomSelectScroller;
        ModeratedBindingOrdered<IStandardRoom> iRoomsBinding;
        IRoomController iCurrentRoom;
        IContainerControl iRoomSelectContainer;
        ZoneWidget iZoneWidget;
        AppTab iAppTab;
        readonly ILog iLog;
        NoDataWidget iNoDataWidget;
        JBorderLayout iLayout;
        /// <summary>
        /// Last scroll position reported by the scroller's ScrollStart event. It is restored after
        /// later list updates.
        /// </summary>
        int iScrollPosition;
        /// <summary>
        /// Set once the selected room has been scrolled into view. Neither this field nor
        /// iScrollPosition is reset on close.
        /// </summary>
        bool iHasScrolledToSelected;

        public RoomSelectWidget(AppTab aAppTab, IControl aPosition, ILog aLog)
        {
            iAppTab = aAppTab;
            iHandlers = aAppTab.TabHandler;
            iLog = aLog;

            // Positioned against the control passed in, anchored at its top-left, and modal.
            iContainer = iHandlers.HandlerOhJ
                .CreateDialog(new JDialogOptions
                {
                    Position = aPosition,
                    Anchor = "topleft",
                    Modal = true
                })
                .WithClass(
                    "popup-list-playinfo widget-roomselect-dialog common-fixed-element");

            // arrow
            iContainer.Add(
                iHandlers.Handler.CreateContainer()
                .WithClass("widget-popover-arrow widget-popover-arrow-top widget-popover-arrow-pullleft"));

            // The content is rebuilt on each open and torn down on each close, through these two
            // handlers.
            iContainer.Open += RoomSelectDialogOpen;
            iContainer.Close += RoomSelectDialogClose;
        }

        void CreateControls()
        {
            JBorderLayout layout = iHandlers.HandlerOhJ
                .CreateBorderLayout(new JBorderLayoutOptions
                {
                    BottomHeight = "38px"
                });

            iRoomSelectContainer = iHandlers.Handler.CreateContainer().WithClass("roomselect full-height");
            iRoomSelectContainer.Visible = false; // don't show until set
            iRoomSelectScroller = iHandlers.HandlerOhJ.CreateScroller(new JScrollerOptions());
            iRoomSelectScroller.ScrollStart += (s, e) => 
            { 
                // Track user scrolls
                iScrollPosition = e.Position; 
            };
         
            IContainerControl scrollerContents = iHandlers.Handler.CreateContainer().WithClass("view-list-alternating");
            iRoomSelectScroller.Add(scrollerContents);
            iRoomSelectContainer.Add(iRoomSelectScroller);

            layout.Middle.Add(iRoomSelectContainer);
            layout.Middle.AddClass("common-background");

            JContainer availableSystemControl = iHandlers.HandlerOhJ
                .CreateContainer()
                .WithClass(
                    "border-top roomselect-alloff popup-list-playinfo-item common-background common-link");
            availableSystemControl.Add(
                iHandlers.HandlerOhJ
                    .CreateLabel(string.Empty)
                    .WithClass(
                        "roomselect-alloff-icon icon-On-Off"));
            availableSystemControl.Add(
                iHandlers.HandlerOhJ
                    .CreateLabel("Turn all systems off")
                    .WithClass(
                        "roomselect-alloff-text"));
            // Only acts when Config.ENABLE_ALL_OFF is set. It then puts every currently bound room
            // into standby; with no binding or no rooms it does nothing.
            availableSystemControl.Vclick += (s, e) =>
            {
                if (Config.ENABLE_ALL_OFF)
                {
                    if (iRoomsBinding != null)
                    {
                        foreach (IStandardRoom room in iRoomsBinding.Values)
                        {
                            room.SetStandby(true);
                        }
                    }
                }
            };
            layout.Bottom.Add(availableSystemControl);

            iContainer.Add(layout);
            iLayout = layout;

            layout.Init();

            // Shared by the row factory and the update callback. The factory stores the row whose
            // name matches the current room, and the callback scrolls to it.
            RoomSelectItemWidget selectedContainer = null;
            iRoomsBinding = new ModeratedBindingOrdered<IStandardRoom>(
                iRooms.House.Rooms,
                scrollerContents,
                standardRoom =>
                {
                    RoomSelectItemWidget roomWidget = new RoomSelectItemWidget(this.iAppTab, standardRoom);
                    JContainer roomContainer = roomWidget.Container;

                    roomContainer.Vclick += (s, e) =>
                    {
                        // Builds a new RoomController from the house and the clicked room on every
                        // click.
                        iRooms.SetCurrentRoom(new RoomController(iRooms.House, standardRoom, iLog));

                        // Clears the highlight from every row so that only the clicked row is
                        // marked active.
                        foreach (RoomSelectItemWidget widget in scrollerContents)
                        {
                            widget.Container.RemoveClass("common-text-active");
                        }

                        roomContainer.AddClass("common-text-active");
                        // Closing the dialog runs RoomSelectDialogClose, which tears down this
                        // list.
                        iContainer.CloseDialog();
                    };

                    // Rows are matched by name. If several rooms share the name, each is
                    // highlighted, and selectedContainer keeps the last one created.
                    if (iCurrentRoom != null && standardRoom.Name == iCurrentRoom.Name)
                    {
                        selectedContainer = roomWidget;
                        roomWidget.SetSelected(true);
                        roomContainer.AddClass("common-text-active");
                    }

                    return roomWidget;
                },
                () =>
                {
                    // After an update: with zero rooms, the no-data message is added once and the
                    // list is hidden. Otherwise the message is removed if present and the list is
                    // shown.
                    if (iRooms.House.Rooms.Values.Count() == 0)
                    {
                        if (iNoDataWidget == null)
                        {
                            iNoDataWidget = new NoDataWidget(iHandlers, "No rooms found");
                            layout.Middle.Add(iNoDataWidget);

                            // hide until ready
                            iRoomSelectContainer.Visible = false;
                        }
                    }
                    else
                    {
                        if (iNoDataWidget != null)
                        {
                            Helper.FindAndRemoveChild(layout.Middle, iNoDataWidget);
                            iNoDataWidget = null;
                        }

                        iRoomSelectContainer.Visible = true;
                    }

                    // Refreshing first lets the scroller measure the new content before any scroll
                    // below.
                    iRoomSelectScroller.Refresh();
                    
                    // On the first update that has a selected row, the view scrolls to that row.
                    // Later updates restore the user's last position; for example, a scroll to 120
                    // is reapplied as Position = 120. If no row is selected, the first update
                    // leaves the scroll alone.
                    if (!iHasScrolledToSelected && selectedContainer != null)
                    {
                        // Scroll the selected room into view on first load.
                        iHasScrolledToSelected = true;
                        iRoomSelectScroller.ScrollToElement(selectedContainer);
                    }
                    else if(iHasScrolledToSelected)
                    {
                        // Scroll back to the previous position on refresh.
                        iRoomSelectScroller.Position = iScrollPosition;
                    }

                }, Config.kDefaultModeratedTimeout, true);
        }

        public void SetRooms(Rooms aRooms)
        {
            iRooms = aRooms;
        }

        public void SetRoom(IRoomController aCurrentRoom)
        {
            iCurrentRoom = aCurrentRoom;
        }

        /// <summary>
        /// Builds the content fresh for this opening, then refreshes the scroller so it measures
        /// it.
        /// </summary>
        void RoomSelectDialogOpen(object sender, EventArgs e)
        {
            CreateControls();
            iRoomSelectScroller.Refresh();
        }

        /// <summary>
        /// Reads the scroller's live position. The scroller exists only after the first open.
        /// </summary>
        public int ScrollPosition
        {
            get { return this.iRoomSelectScroller.Position; }
        }

        /// <summary>
        /// Undoes what Open built so the next open starts clean. The binding goes first, so its
        /// callbacks stop before the containers they touch are disposed.
        /// </summary>
        void RoomSelectDialogClose(object sender, EventArgs args)
        {
            if (iRoomsBinding != null)
            {
                iRoomsBinding.Dispose();
                iRoomsBinding = null;
            }

            if (iRoomSelectContainer != null)
            {
                iRoomSelectContainer.Dispose();
                iRoomSelectContainer = null;
            }

            if (iLayout != null)
            {
                Helper.FindAndRemoveChild(iContainer, iLayout);
                iLayout = null;
            }

            if (iZoneWidget != null)
            {
                iContainer.RemoveClass("roomselect-widget-group");
                iZoneWidget.Dispose();
                iZoneWidget = null;
            }
        }

        public JDialog Container
        {
            get 
            { 
                return iContainer; 
            }
        }

        public string Id
        {
            get
            {
                return iContainer.Id;
            }
        }

        /// <summary>
        /// Releases the room binding if the dialog is still open, then disposes the dialog itself.
        /// </summary>
        public void Dispose()
        {
            if (iRoomsBinding != null)
            {
                this.iRoomsBinding.Dispose();
                this.iRoomsBinding = null;
            }

            this.Container.Dispose();
        }
    }
}

/*
 * Manages a multiroom view that starts hidden and, once SetRooms supplies the rooms, follows a
 * watchable flag. While the flag is true it shows room tiles in a column layout inside a scroller;
 * while it is false it shows a "not available" message. Each flag value clears the container
 * through DestroyControls and then rebuilds it. Tiles come from a moderated ordered binding over
 * the house's rooms. Its update callback swaps the spinner or a "No rooms found" widget for the
 * layout and restores the saved scroll position. Selecting a tile raises Selected, and a tile's
 * group button toggles a dialog that hosts a ZoneWidget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using ohLog;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views
{
    public class MultiRoomView : IControl, IDisposable
    {
        /// <summary>
        /// Backing delegate for Selected, replaced as a whole by the accessors below and never
        /// modified in place.
        /// </summary>
        EventHandler OnSelected;
        public event EventHandler Selected
        {
            // Reads the current list, builds a combined copy, and swaps it in only if no other
            // thread changed OnSelected in between; otherwise it retries with the newer list so no
            // concurrent subscription is lost.
            add
            {
                EventHandler handler = OnSelected;
                EventHandler check;
                do
                {
                    check = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(check, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref OnSelected, newHandler, check);
                } while(handler != check);
            }
            // Same retry loop as add; removing a handler that is not subscribed yields an
            // unchanged list, so the first swap succeeds.
            remove
            {
                EventHandler handler = OnSelected;
                EventHandler check;
                do 
                {
                    check = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(check, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref OnSelected, newHandler, check);
                } while(handler != check);
            }
        }

        /// <summary>
        /// The container is created hidden and stays empty until SetRooms is called.
        /// </summary>
        public MultiRoomView(AppTab aAppTab, IWatchable<bool> aHasMultiRoom, ILog aLog)
        {
            iAppTab = aAppTab;
            iHasMultiRoom = aHasMultiRoom;
            iLog = aLog;

            iHandlers = aAppTab.TabHandler;
            iContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass("full-height multiroom");

            iContainer.Visible = false;
        }

        /// <summary>
        /// Calling again disposes the previous flag binding first, so only one callback ever
        /// rebuilds the container, and the new Rooms instance is used from then on.
        /// </summary>
        public void SetRooms(Rooms aRooms)
        {
            iContainer.Visible = true;
            iRooms = aRooms;

            if (iHasMultiRoomBinding != null)
            {
                iHasMultiRoomBinding.Dispose();
                iHasMultiRoomBinding = null;
            }

            iHasMultiRoomBinding = new Binding<bool>(
                iHasMultiRoom,
                delegate(bool hasMultiRoom)
                {
                    // Clearing first means switching between true and false never leaves both the
                    // tile layout and the message in the container.
                    DestroyControls();

                    if (hasMultiRoom)
                    {
                        CreateControls();
                        iMultiroomScroller.Refresh();
                    }
                    else
                    {
                        iContainer.Add(new NoDataWidget(iHandlers, "Multiroom is not available"));
                    }
                });
        }

        /// <summary>
        /// Requires iRooms to be set. The spinner stays visible and the scroller hidden until the
        /// first update callback sees at least one room.
        /// </summary>
        void CreateControls()
        {
            iLayout = iHandlers.Handler.CreateContainer().WithClass("full-height");
            iContainer.Add(iLayout);

            SpinnerWidget loader = new SpinnerWidget(iHandlers, "spinner-lg", true);
            iLayout.Add(loader);

            iMultiroomScroller = iHandlers.HandlerOhJ.CreateScroller(new CyreTro.Org.JScrollerOptions());
            // Saves the scroll position whenever scrolling starts, and the update callback
            // reapplies it after rebuilding.
            iMultiroomScroller.ScrollStart += (s, e) => iAppTab.Settings.MultiroomSettings.Update(new ScrollSettings { ScrollerPosition = iMultiroomScroller.Position });
            iMultiroomScroller.Visible = false;

            CyreTro.Org.JColumnLayout columnLayout = iHandlers.HandlerOhJ.CreateColumnLayout(new CyreTro.Org.JColumnLayoutOptions { ColWidth = 300, Margin = 30 });
            columnLayout.Visible = false;
            iMultiroomScroller.Add(columnLayout);

            iLayout.Add(iMultiroomScroller);
            // Init runs only after the layout has been attached to the scroller and the scroller
            // to iLayout.
            columnLayout.Init();

            // Captured by the closures below, this keeps TileChanged from refreshing the layout
            // until the first non-empty update has finished.
            bool layoutInitialized = false;

            iRoomsBinding = new ModeratedBindingOrdered<IStandardRoom>(
                iRooms.House.Rooms,
                columnLayout,
                delegate(IStandardRoom standardRoom)
                {
                    // Each room gets its own tile. The tile is hidden here and shown only by the
                    // update callback once the layout is ready.
                    MultiroomTileWidget roomWidget = new MultiroomTileWidget(iAppTab, standardRoom, iRooms, iLog);
                    roomWidget.TileChanged += (s, e) => { if (layoutInitialized) columnLayout.RefreshUI(true); };
                    roomWidget.Selected += (s, e) =>
                        {
                            if (OnSelected != null)
                            {
                                OnSelected(this, new EventArgs());
                            }

                            // Subscribers to Selected are notified before the current room
                            // changes.
                            iRooms.SetCurrentRoom(e.Room);
                        };

                    BindRoomGroupButton(roomWidget, standardRoom);

                    roomWidget.Container.Visible = false;
                    return roomWidget;
                },
                delegate
                {
                    // With zero rooms the "No rooms found" widget is added only once, however many
                    // empty updates arrive.
                    if (iRooms.House.Rooms.Values.Count() == 0)
                    {
                        if (iNoDataWidget == null)
                        {
                            iNoDataWidget = new NoDataWidget(iHandlers, "No rooms found");
                            iLayout.Add(iNoDataWidget);
                            iMultiroomScroller.Visible = false;
                        }
                    }
                    else
                    {
                        // Setting loader to null makes the spinner removal happen only on the
                        // first non-empty update.
                        if (loader != null)
                        {
                            Helper.FindAndRemoveChild(iLayout, loader);
                            loader = null;
                            iMultiroomScroller.Visible = true;
                        }

                        if (iNoDataWidget != null)
                        {
                            Helper.FindAndRemoveChild(iLayout, iNoDataWidget);
                            iNoDataWidget = null;
                            iMultiroomScroller.Visible = true;
                        }

                        // Every child of the column layout must be a MultiroomTileWidget, because
                        // any other control type would fail the cast below.
                        var children = columnLayout.Select(control => new { control });
                        foreach (var tab in children)
                        {
                            // necessary because we are casting from base IControl type
                            ((MultiroomTileWidget)tab.control).Container.Visible = true;
                        }

                        columnLayout.Visible = true;
                        columnLayout.RefreshUI(true);
                        iMultiroomScroller.Position = iAppTab.Settings.MultiroomSettings.Settings.Value.ScrollerPosition;
                        iMultiroomScroller.Refresh();

                        layoutInitialized = true;
                    }
                },
                Config.kDefaultModeratedTimeout
            );
        }

        /// <summary>
        /// Disposes the zone widget and the rooms binding so the tile and update callbacks stop. It
        /// then clears the container and resets the dialog state, so a later group press starts
        /// with no dialog open.
        /// </summary>
        void DestroyControls()
        {
            if (iZoneWidget != null)
            {
                iZoneWidget.Dispose();
            }
            iContainer.Clear();
            iCurrentGroupRoom = null;
            iCommonDialogWidget = null;
            iZoneWidget = null;
            iNoDataWidget = null;
            iLayout = null;

            if (iRoomsBinding != null)
            {
                iRoomsBinding.Dispose();
                iRoomsBinding = null;
            }

            iContainer.RemoveClass("roomselect-widget-group");
        }

        /// <summary>
        /// Toggles a group dialog per tile. For example, pressing group on room A opens a dialog
        /// for A, and pressing it on A again removes that dialog and sets iCurrentGroupRoom to null
        /// without reopening. Pressing it on B while A's dialog is open removes A's dialog and
        /// opens one for B.
        /// </summary>
        void BindRoomGroupButton(MultiroomTileWidget aRoomSelectItemWidget, IStandardRoom aStandardRoom)
        {
            aRoomSelectItemWidget.GroupSelected += delegate
            {
                if (iCommonDialogWidget != null)
                {
                    iMultiroomScroller.ScrollerDisabled = false;
                    if (iZoneWidget != null)
                    {
                        iZoneWidget.Dispose();
                        iZoneWidget = null;
                    }
                    Helper.FindAndRemoveChild(iContainer, iCommonDialogWidget);
                    iCommonDialogWidget = null;
                }

                // A reference comparison: the same room object as the open dialog means close
                // only.
                if (iCurrentGroupRoom != aStandardRoom)
                {
                    iCommonDialogWidget = new CommonDialogWidget(iHandlers, new CyreTro.Org.JDialogOptions(), "Group", "", "40px", "0px", true);
                    iCommonDialogWidget.Dialog.AddClass("roomselect-group-widget");
                    iContainer.Add(iCommonDialogWidget);

                    if (!iCommonDialogWidget.Dialog.IsOpen)
                    {
                        // Scrolling is disabled while the dialog is open and re-enabled in both
                        // close paths.
                        iMultiroomScroller.ScrollerDisabled = true;
                        iCommonDialogWidget.Dialog.OpenDialog();
                    }

                    iZoneWidget = new ZoneWidget(iAppTab, aStandardRoom, iRooms, () => iCommonDialogWidget.Dialog.CloseDialog(), iLog);
                    iCommonDialogWidget.Body.Add(iZoneWidget);

                    // The null check skips cleanup when the group-button path has already disposed
                    // the zone widget. Resetting iCurrentGroupRoom lets the next press on the same
                    // room open the dialog again.
                    iCommonDialogWidget.Closed += (s, e) =>
                        {
                            if (iZoneWidget != null)
                            {
                                iMultiroomScroller.ScrollerDisabled = false;
                                Helper.FindAndRemoveChild(iCommonDialogWidget.Body, iZoneWidget);
                                iZoneWidget.Dispose();
                                iZoneWidget = null;
                                iCurrentGroupRoom = null;
                            }
                        };

                    iZoneWidget.Open();

                    iCurrentGroupRoom = aStandardRoom;
                }
                else
                {
                    iCurrentGroupRoom = null;
                }
            };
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
        /// Tears down the controls before dropping the flag binding, so no further flag value
        /// rebuilds them. SetRooms must be called to show the view again.
        /// </summary>
        public void Hide()
        {
            DestroyControls();

            if (iHasMultiRoomBinding != null)
            {
                iHasMultiRoomBinding.Dispose();
                iHasMultiRoomBinding = null;
            }

            iContainer.Visible = false;
        }

        /// <summary>
        /// After this the container is disposed, and the view should not be shown again.
        /// </summary>
        public void Dispose()
        {
            Hide();

            iContainer.Dispose();
        }

        readonly IWatchable<bool> iHasMultiRoom;
        Binding<bool> iHasMultiRoomBinding;
        IContainerControl iContainer;
        TabHandlers iHandlers;
        Rooms iRooms;
        CyreTro.Org.JScroller iMultiroomScroller;
        ModeratedBindingOrdered<IStandardRoom> iRoomsBinding;
        ZoneWidget iZoneWidget;
        /// <summary>
        /// Room whose group dialog is currently open, or null when none is open.
        /// </summary>
        IStandardRoom iCurrentGroupRoom;
        AppTab iAppTab;
        NoDataWidget iNoDataWidget;
        IContainerControl iLayout;
        CommonDialogWidget iCommonDialogWidget;
        readonly ILog iLog;
    }
}

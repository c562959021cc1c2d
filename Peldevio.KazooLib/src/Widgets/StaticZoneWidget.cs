/*
 * Satellite-room control. It shows an icon; clicking it while a current room is set opens a dialog
 * that lists that room's satellites and binds to them, and clicking again or closing the dialog
 * tears everything down. Bind builds a StaticZoneItemWidget for each satellite through a moderated
 * binding, keyed by room name in iStaticList. It also follows the room's zone sender and registers
 * this widget as an ordered watcher of its listeners. Selecting an unchecked item makes that room
 * listen to the current room, and selecting a checked one stops it. Listener additions and
 * removals set the matching item ON or OFF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using CyreTro.Av;
using Peldevio.KazooLib.Lib;
using CyreTro.Org;

namespace Peldevio.KazooLib.Widgets
{
    public class StaticZoneWidget : IControl, IDisposable, IOrderedWatcher<IStandardRoom> {

        /// <summary>
        /// Always present; its action-zone class is also the selector the dialog positions itself
        /// against.
        /// </summary>
        JContainer iContainer;
        TabHandlers iHandlers;
        /// <summary>
        /// Non-null only while the dialog exists; Vclick and SetRoom test it to tell open from
        /// closed.
        /// </summary>
        JDialog iLinkedRoomsContainer;
        JScroller iScroller;

        IContainerControl iScrollerContents;

        IRoomController iCurrentRoom;

        /// <summary>
        /// Created by Bind and read by HasSatellite, so the ordered watcher callbacks depend on it
        /// being set.
        /// </summary>
        ModeratedBindingOrdered<IStandardRoom> iSatelliteBinding;
        ModeratedBindingOrdered<IStandardRoom> iListenerBinding;

        Binding<IZoneSender> iZoneBinding;

        ILabelControl iZoneIcon;

        /// <summary>
        /// Kept so that the watcher can be removed from the old sender when the binding reports a
        /// new one, or in Unbind.
        /// </summary>
        IZoneSender iZoneSender;

        /// <summary>
        /// Item widgets keyed by room name; a later satellite with the same name replaces the
        /// earlier entry.
        /// </summary>
        Dictionary<string, StaticZoneItemWidget> iStaticList;

        ZoneWidget iRoomSelectGroupWidget;

        AppTab iAppTab;

        public StaticZoneWidget( AppTab aAppTab ) {

            iAppTab = aAppTab;
            iHandlers = aAppTab.TabHandler;

            CreateControls();

        }

        /// <summary>
        /// A null room while the dialog is open drops the bindings but leaves the dialog; a
        /// non-null room is only stored, and Bind reads it when the dialog next opens.
        /// </summary>
        public void SetRoom( IRoomController aCurrentRoom ) {

            if( aCurrentRoom == null && iLinkedRoomsContainer != null ) {
                Unbind();
            }

            iCurrentRoom = aCurrentRoom;

        }

        /// <summary>
        /// Requires a non-null iCurrentRoom and a prior CreateLinkedRoomsControls, because it uses
        /// iScrollerContents and iScroller. The item map is rebuilt so that each open starts empty.
        /// </summary>
        void Bind() {

            iStaticList = new Dictionary<string, StaticZoneItemWidget>();

            iSatelliteBinding = new ModeratedBindingOrdered<IStandardRoom>( iCurrentRoom.StandardRoom.Satellites, iScrollerContents,
                ( standardRoom ) => {

                    StaticZoneItemWidget StaticRoomWidget = new StaticZoneItemWidget( iAppTab, standardRoom );

                    // OFF makes the item's room listen to the current room; ON stops it through
                    // Helper on the handler's watchable thread; PENDING does nothing.
                    StaticRoomWidget.Selected += ( s, e ) => {

                        if( StaticRoomWidget.Checked == State.OFF ) {
                            e.Room.ListenTo( iCurrentRoom.StandardRoom );
                        } else  if( StaticRoomWidget.Checked == State.ON ) {
                            Helper.StopRoom( iHandlers.Handler.WatchableThread, e.Room );
                        }

                    };

                    if( !iStaticList.ContainsKey( standardRoom.Name ) ) {
                        iStaticList.Add( standardRoom.Name, StaticRoomWidget );
                    } else {
                        iStaticList[standardRoom.Name] = StaticRoomWidget;
                    }

                    return StaticRoomWidget;
                },
                () => {
                    // The scroller was hidden when it was created and is first shown by this
                    // binding callback.
                    iScroller.Visible = true;
                    iScroller.Refresh();
                },
                Config.kDefaultModeratedTimeout
            );

            // OrderedAdd reaches HasSatellite, which reads iSatelliteBinding, so the satellite
            // binding is created before the zone watcher is added here.
            iZoneBinding = new Binding<IZoneSender>( iCurrentRoom.StandardRoom.ZoneSender, ( IZoneSender zone ) => {

                if( iZoneSender != null ) {
                    iZoneSender.Listeners.RemoveWatcher( this );
                }

                iZoneSender = zone;
                iZoneSender.Listeners.AddWatcher( this );

            } );

        }

        /// <summary>
        /// Every member is null-checked and cleared, so the click handler, Close handler, SetRoom
        /// and Dispose can all call this, and later calls do nothing. The watcher is removed before
        /// the bindings are disposed.
        /// </summary>
        void Unbind() {

            if( iZoneSender != null ) {
                iZoneSender.Listeners.RemoveWatcher( this );
                iZoneSender = null;
            }

            if( iSatelliteBinding != null ) {
                iSatelliteBinding.Dispose();
                iSatelliteBinding = null;
            }

            if( iZoneBinding != null ) {
                iZoneBinding.Dispose();
                iZoneBinding = null;
            }

            if( iListenerBinding != null ) {
                iListenerBinding.Dispose();
                iListenerBinding = null;
            }

        }

        void CreateControls() {

            iContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass( "action-zone" );

            iZoneIcon = iHandlers.Handler.CreateLabel( string.Empty ).WithClass( "icon-Satellite-Room" );
            iContainer.Add( iZoneIcon );

            // With the dialog present, this tears down the group widget, the bindings and the
            // dialog; otherwise it opens the dialog and binds, but only when a room is set.
            iContainer.Vclick += ( s, e ) => {

                if( iLinkedRoomsContainer != null ) {

                    if( iRoomSelectGroupWidget != null ) {
                        iRoomSelectGroupWidget.Dispose();
                        iRoomSelectGroupWidget = null;
                    }

                    Unbind();

                    iLinkedRoomsContainer.Visible = false;
                    iLinkedRoomsContainer.Dispose();
                    iLinkedRoomsContainer = null;

                } else if( iCurrentRoom != null ) {

                    CreateLinkedRoomsControls();
                    Bind();
                }
            };
        }

        /// <summary>
        /// Must run before Bind, which fills iScrollerContents and refreshes iScroller, both
        /// created at the end of this method.
        /// </summary>
        void CreateLinkedRoomsControls() {

            iLinkedRoomsContainer = iHandlers.HandlerOhJ.CreateDialog(
                new JDialogOptions() {
                    PositionSelector = ".action-zone",
                    BackDropCssClass = "clearbackdrop",
                    Anchor = "topleft"
                })
            .WithClass( "popup-list-playinfo static-zone-dialog common-fixed-element common-background" );

            iLinkedRoomsContainer.Add(
                iHandlers.Handler.CreateContainer().WithClass( " widget-popover-arrow widget-popover-arrow-top" )
            );

            iLinkedRoomsContainer.OpenDialog();

            iLinkedRoomsContainer.Open += ( s, e ) => {
                iContainer.AddClass( "common-text-active" );
            };

            // Runs the same teardown as the icon's close branch, and clears iLinkedRoomsContainer
            // so that the next click reopens the dialog.
            iLinkedRoomsContainer.Close += ( s, e ) => {

                iContainer.RemoveClass( "common-text-active" );

                if( iRoomSelectGroupWidget != null ) {
                    iRoomSelectGroupWidget.Dispose();
                    iRoomSelectGroupWidget = null;
                }

                Unbind();

                iLinkedRoomsContainer.Dispose();
                iLinkedRoomsContainer = null;

            };

            iScroller = iHandlers.HandlerOhJ.CreateScroller( new JScrollerOptions() );
            iScrollerContents = iHandlers.Handler.CreateContainer();
            iScroller.Add( iScrollerContents );
            iScroller.Visible = false;
            iLinkedRoomsContainer.Add( iScroller );

        }

        public JContainer Container {
            get { return iContainer; }
        }

        public string Id {
            get { return iContainer.Id; }
        }

        /// <summary>
        /// Unbinding first removes this widget from the zone sender's listeners, so it receives no
        /// more ordered callbacks.
        /// </summary>
        public void Dispose() {
            Unbind();
            iContainer.Dispose();
        }

        /// <summary>
        /// Linear search of the bound satellites by Name, not by reference; with satellites A, B
        /// and C, a listener named B matches on the second comparison.
        /// </summary>
        bool HasSatellite( IStandardRoom aItem ) {

            var listeners = iSatelliteBinding.Values.ToList<IStandardRoom>();

            bool hasListener = false;

            foreach( IStandardRoom room in listeners ) {
                if( room.Name == aItem.Name ) {
                    hasListener = true;
                    break;
                }
            }

            return hasListener;

        }

        /// <summary>
        /// When a room joins the listeners and is a satellite, the item stored under its name is
        /// set ON; the scroller refreshes in either case.
        /// </summary>
        public void OrderedAdd( IStandardRoom aItem, uint aIndex )
        {
            if( HasSatellite( aItem ) ) {
                iStaticList[ aItem.Name].ToggleCheckbox( State.ON );
            }

            iScroller.Refresh();
        }

        public void OrderedClose()
        {
        }

        public void OrderedInitialised()
        {
        }

        public void OrderedMove( IStandardRoom aItem, uint aFrom, uint aTo )
        {

        }

        public void OrderedOpen()
        {
        }

        /// <summary>
        /// Mirrors OrderedAdd: a satellite that leaves the listeners has its item set OFF.
        /// </summary>
        public void OrderedRemove( IStandardRoom aItem, uint aIndex )
        {
            if( HasSatellite( aItem ) ) {
                iStaticList[aItem.Name].ToggleCheckbox( State.OFF );
            }

            iScroller.Refresh();
        }
    }
}

/*
 * Builds a room selection tile with the room's name, a volume button, artwork, a now-playing title
 * and subtitle, a listeners view and a Group button. It raises events when the user picks the
 * room, presses Group, or when what the tile shows changes. The constructor wraps the room in a
 * small controller adapter and builds the controls. It then watches the room's zone sender and a
 * ZoneRoomAdapter built from the house's available rooms. Zone sender callbacks keep
 * iIsZoneSender, ordered callbacks keep iHasZoneReceivers, and the Group button is visible only
 * when both are true.
 */
using System;
using System.Linq;
using Peldevio.KazooLib;
using Peldevio.KazooLib.Lib;
using static Peldevio.KazooLib.Lib.InfoBinding;
using Peldevio.KazooLib.Views.CommonView;
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.Runner.Framework;
using ohLog;

namespace Peldevio.KazooLib.Widgets
{
    /// <summary>
    /// Acts as a watcher of the room's zone sender (Item callbacks) and of the ordered receiver
    /// rooms (Ordered callbacks), and as the info target whose Title and Subtitle1 setters fill the
    /// tile's labels.
    /// </summary>
    public class MultiroomTileWidget : IControl, IWatcher<IZoneSender>, IOrderedWatcher<IStandardRoom>, IInfoControl
    {
        /// <summary>
        /// Edge length passed to ArtworkBinding when it requests the small album image.
        /// </summary>
        private readonly uint kImageSize = 35;
        private TabHandlers iHandlers;
        private JContainer iContainer;
        private JButton iGroupButton;

        public event EventHandler<EventArgs> GroupSelected;
        public event EventHandler<CurrentRoomEventArgs> Selected;
        public event EventHandler<EventArgs> TileChanged;

        private readonly IStandardRoom iStandardRoom;
        private readonly ZoneRoomAdapter iZoneSendersRoomAdapter;

        private RoomListenersView iRoomListenersView;

        private Binding<RoomChannel> iChannelBinding;
        private Binding<RoomMetadata> iMetadataBinding;
        private Binding<RoomMetatext> iMetatextBinding;

        private readonly IRoomController iRoomController;
        private AppTab iAppTab;
        private Rooms iRooms;
        /// <summary>
        /// Set from the zone sender's Enabled flag, and cleared when the sender closes.
        /// </summary>
        private bool iIsZoneSender;
        /// <summary>
        /// True while the ZoneRoomAdapter reports at least one room. Combined with iIsZoneSender to
        /// decide whether Group is shown.
        /// </summary>
        private bool iHasZoneReceivers;

        private IObservableImageControl iArtwork;
        private ILabelControl iLabelHeading;
        private ILabelControl iLabelSubHeading;

        private IControlBinding iArtworkBinding;
        private IControlBinding iInfoBinding;
        private VolumeButtonWidget iVolumeButtonWidget;
        private readonly ILog iLog;

        public MultiroomTileWidget(AppTab aAppTab, IStandardRoom aStandardRoom, Rooms aRooms, ILog aLog)
        {
            iAppTab = aAppTab;
            iHandlers = aAppTab.TabHandler;
            iStandardRoom = aStandardRoom;
            iRooms = aRooms;
            iLog = aLog;

            // Gives the artwork, info and volume bindings an IRoomController over this room
            // without a full controller; only Name, StandardRoom and Info are usable on it.
            iRoomController = new RoomControllerAdapter(aStandardRoom);
            var controller = iRoomController.StandardRoom;

            iZoneSendersRoomAdapter = new ZoneRoomAdapter(
                aStandardRoom,
                aRooms.House.RoomsAvailable,
                new ZoneRoomAdapter.WatcherFactoryReceiver());

            // Must run before the watchers are added, because the watcher callbacks use
            // iGroupButton and iRoomListenersView, which only exist after this call.
            CreateControl();

            //  Order important.
            iStandardRoom.ZoneSender.AddWatcher(this);
            // ItemOpen records iIsZoneSender without touching the button. OrderedAdd then combines
            // it with iHasZoneReceivers, so the sender state needs to be registered before
            // receivers arrive.
            iZoneSendersRoomAdapter.AddWatcher(this);
        }

        /// <summary>
        /// Subscribes to the room's info streams so that any change raises TileChanged, and
        /// attaches artwork and text bindings to iRoomController. It calls Unbind first so that
        /// calling it again replaces the old subscriptions instead of stacking them.
        /// </summary>
        private void Bind()
        {
            Unbind();

            iChannelBinding = new Binding<RoomChannel>(iRoomController.Info.Channel, channel =>
            {
                if (TileChanged != null)
                {
                    TileChanged(this, EventArgs.Empty);
                }
            });

            iMetadataBinding = new Binding<RoomMetadata>(iRoomController.Info.Metadata, metadata =>
            {
                if(TileChanged != null)
                {
                    TileChanged(this, EventArgs.Empty);
                }
            });

            iMetatextBinding = new Binding<RoomMetatext>(iRoomController.Info.Metatext, metatext =>
            {
                if (TileChanged != null)
                {

                    TileChanged(this, EventArgs.Empty);
                }
            });

            // Needs iArtwork, so Bind may only run after CreateControl has created the image
            // control.
            iArtworkBinding = new ArtworkBinding(iAppTab, iArtwork, Config.kDefaultSmallAlbumImage, kImageSize);
            iArtworkBinding.SetRoom(iRoomController);

            // Passes this tile as the info target, so incoming track text arrives through the
            // Title and Subtitle1 setters.
            iInfoBinding = new InfoBinding(iAppTab, this);
            iInfoBinding.SetRoom(iRoomController);
        }

        /// <summary>
        /// Disposes each binding and nulls its field. A second call, or a call before Bind, does
        /// nothing for bindings that are already null.
        /// </summary>
        private void Unbind()
        {
            if (iChannelBinding != null)
            {
                iChannelBinding.Dispose();
                iChannelBinding = null;
            }

            if (iMetadataBinding != null)
            {
                iMetadataBinding.Dispose();
                iMetadataBinding = null;
            }

            if (iMetatextBinding != null)
            {
                iMetatextBinding.Dispose();
                iMetatextBinding = null;
            }

            if (iArtworkBinding != null)
            {
                iArtworkBinding.Dispose();
                iArtworkBinding = null;
            }

            if (iInfoBinding != null)
            {
                iInfoBinding.Dispose();
                iInfoBinding = null;
            }
        }

        /// <summary>
        /// Builds the control tree and wires the click and change handlers. The name button and
        /// volume widget go into the header group, followed by the artwork and play info, the Group
        /// button and the listeners view. It finishes by calling Bind.
        /// </summary>
        protected IControl CreateControl()
        {
            iContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass("roomselect-widget-tile common-shadow common-background");
          
            var group = iHandlers.HandlerOhJ.CreateContainer().WithClass("clearfix");

            var nameButton = iHandlers.HandlerOhJ.CreateButton(iStandardRoom.Name).WithClass("widget-select-header common-link");
            group.Add(nameButton);

            iGroupButton = iHandlers.HandlerOhJ.CreateButton("Group").WithClass("common-button-highlight common-raised-button common-link common-tile text-center");
            // Both flags are still false here, so the button starts hidden until the watcher
            // callbacks report a sender and receivers.
            iGroupButton.Visible = iHasZoneReceivers && iIsZoneSender;
            iContainer.Add(group);

            var InfoContainer = iHandlers.Handler.CreateContainer().WithClass("multiroom-info-container");
            {
              
                var artworkContainer = iHandlers.Handler.CreateContainer().WithClass("artwork-container");
                {

                    var artwork = iHandlers.Handler.CreateContainer().WithClass("artwork");

                    iArtwork = iHandlers.HandlerOhJ.CreateImage();
                    // Swaps a failed artwork load for the error image and logs it once. Skipping
                    // the case where the error image itself failed prevents an endless
                    // error-and-retry loop. An empty Uri is not logged or replaced.
                    iArtwork.Error += (s,e) =>
                        {
                            if (iArtwork.Uri != Config.kDefaultSmallErrorImage
                                && !string.IsNullOrEmpty(iArtwork.Uri))
                            {
                                UserLog.Instance.Write("Now Playing failed artwork request: " + iArtwork.Uri);
                                iArtwork.Uri = Config.kDefaultSmallErrorImage;
                            }
                        };
                    artwork.Add(iArtwork);
                    artworkContainer.Add(artwork);
                }
                InfoContainer.Add(artworkContainer);


                var playInfo = iHandlers.Handler.CreateContainer().WithClass("queue-playinfo");
                {
                    iLabelHeading= iHandlers.Handler.CreateLabel("").WithClass("roomselect-nowplaying-title common-text common-text-strong ellipsis");
                    playInfo.Add(iLabelHeading);

                    iLabelSubHeading = iHandlers.Handler.CreateLabel("").WithClass("roomselect-nowplaying-subtitle common-text ellipsis");
                    playInfo.Add(iLabelSubHeading);
                }
                InfoContainer.Add(playInfo);
            }
            iContainer.Add(InfoContainer);

            iContainer.Add(iGroupButton);

            iVolumeButtonWidget = new VolumeButtonWidget(iAppTab, ePopoverDirection.CenterScreen, false, "volume-indicator-view");
            group.Add(iVolumeButtonWidget);
            // Shares the same adapter as the artwork and info bindings, so all of them read the
            // one Info controller created for this room.
            iVolumeButtonWidget.SetRoom(iRoomController);

            iRoomListenersView = new RoomListenersView(iAppTab, iStandardRoom);
            iRoomListenersView.Changed += (s,e) =>
            {
                if (TileChanged != null)
                { 
                    TileChanged(this, new EventArgs()); 
                }
            };
            iContainer.Add(iRoomListenersView);

            iGroupButton.Vclick += (s, e) =>
                {
                    if (GroupSelected != null)
                    {
                        GroupSelected(this, new EventArgs());
                    }
                };
            // Each click builds a new RoomController for the house and room, and hands it to
            // Selected subscribers in CurrentRoomEventArgs.
            nameButton.Vclick += (s, e) =>
                {
                    if (Selected != null)
                    {
                        Selected(
                            this,
                            new CurrentRoomEventArgs
                                {
                                    Room = new RoomController(iRooms.House, iStandardRoom, iLog)
                                });
                    }
                };
            Bind();

            return iContainer;
        }

        /// <summary>
        /// Minimal IRoomController over a single room. It owns the info controller created in its
        /// constructor and disposes it in Dispose. Accessing any other member throws
        /// NotSupportedException.
        /// </summary>
        private class RoomControllerAdapter : IRoomController
        {
            private IStandardRoomInfo iStandardRoomInfo;
            private IStandardRoom iStandardRoom;

            public RoomControllerAdapter(IStandardRoom aStandardRoom)
            {
                iStandardRoom = aStandardRoom;
                iStandardRoomInfo = aStandardRoom.CreateInfoController();
            }

            public string Name { get { return iStandardRoom.Name; } }

            public IStandardRoom StandardRoom { get { return iStandardRoom; } }

            public CyreTro.Os.App.StandardRoomWatcherMusic Music { get { throw new NotSupportedException(); } }
            public CyreTro.Os.App.StandardRoomWatcherRadio Radio { get { throw new NotSupportedException(); } }
            public CyreTro.Os.App.StandardRoomWatcherExternal External { get { throw new NotSupportedException(); } }
            public CyreTro.Os.App.StandardRoomWatcherSenders Senders { get { throw new NotSupportedException(); } }
            public CyreTro.Os.App.StandardRoomWatcherDisc Disc { get { throw new NotSupportedException(); } }

            public IStandardRoomTime Time { get { throw new NotSupportedException(); } }
            public IStandardRoomInfo Info { get { return iStandardRoomInfo; } }
            public IStandardPlaylistWriter Playlist { get { throw new NotSupportedException(); } }

            public IStandardRoomController Controller { get { throw new NotSupportedException(); } }

            public void Dispose()
            {
                iStandardRoomInfo.Dispose();
            }
        }

        public JContainer Container { get { return iContainer; } }

        /// <summary>
        /// Records sender state and binds the listeners view, but leaves the Group button alone.
        /// Its visibility is settled by the Ordered callbacks that follow.
        /// </summary>
        public void ItemOpen(string aId, IZoneSender aValue)
        {
            iIsZoneSender = aValue.Enabled;
            iRoomListenersView.CreateBinding(aValue);
        }

        /// <summary>
        /// Unlike ItemOpen, this refreshes Group visibility and raises TileChanged, because the
        /// tile is already showing.
        /// </summary>
        public void ItemUpdate(string aId, IZoneSender aValue, IZoneSender aPrevious)
        {
            iIsZoneSender = aValue.Enabled;
            iRoomListenersView.CreateBinding(aValue);

            iGroupButton.Visible = iHasZoneReceivers && iIsZoneSender;

            if (TileChanged != null)
            {
                TileChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Hides Group at once and drops the listener bindings. They come back only when a later
        /// ItemOpen rebinds them.
        /// </summary>
        public void ItemClose(string aId, IZoneSender aValue)
        {
            iIsZoneSender = false;
            iGroupButton.Visible = false;
            iRoomListenersView.DisposeBindings();
        }

        public string Id 
        {
            get
            {
                return iContainer.Id;
            } 
        }

        /// <summary>
        /// Unbinds before the room controller is disposed, because the bindings read its Info. Both
        /// watchers are removed before the adapter is disposed, so no callback reaches a
        /// half-disposed tile.
        /// </summary>
        public void Dispose()
        {
            Unbind();

            iRoomListenersView.Dispose();

            iStandardRoom.ZoneSender.RemoveWatcher(this);
            iZoneSendersRoomAdapter.RemoveWatcher(this);
            iZoneSendersRoomAdapter.Dispose();
            iVolumeButtonWidget.Dispose();

            iRoomController.Dispose();
            iContainer.Dispose();
        }

        public void OrderedOpen()
        {
        }

        public void OrderedInitialised()
        {
        }

        /// <summary>
        /// Only clears the flag. Button visibility is updated by the next Add, Remove or zone
        /// sender update.
        /// </summary>
        public void OrderedClose()
        {
            iHasZoneReceivers = false;
        }

        /// <summary>
        /// Any added receiver room is enough to allow grouping, so the flag is set without
        /// counting.
        /// </summary>
        public void OrderedAdd(IStandardRoom aItem, uint aIndex)
        {
            iHasZoneReceivers = true;
            iGroupButton.Visible = iHasZoneReceivers && iIsZoneSender;
        }

        public void OrderedMove(IStandardRoom aItem, uint aFrom, uint aTo)
        {
        }

        public void OrderedRemove(IStandardRoom aItem, uint aIndex)
        {
            // Recounted from the adapter instead of decremented, so the flag stays correct for any
            // number of rooms. For example, with two receivers, removing one leaves one value, and
            // the flag stays true.
            iHasZoneReceivers = iZoneSendersRoomAdapter.Values.Count() > 0; 
            iGroupButton.Visible = iHasZoneReceivers && iIsZoneSender;
        }

        public string Title
        {
            set
            {
                // Maps a null title to an empty string so the label never receives null.
                iLabelHeading.Text = string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }

        public string Subtitle1
        {
            set
            {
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

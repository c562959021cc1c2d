/*
 * Shows the rooms listening to a zone sender, leaving out the satellites of the sender's room, as
 * name-sorted RoomListenersItemView tiles. CreateBinding builds a private
 * ZoneReceiversWithoutSatellitesRooms, which watches both the sender's Listeners and its room's
 * Satellites and republishes their difference as an ordered watchable. A ModeratedBindingOrdered
 * then fills the container with one tile per room and raises Changed through its change callback.
 * DisposeBindings, which CreateBinding also calls first, clears the container and disposes the
 * binding before the room list it was built on. Dispose does the same and then disposes the
 * container.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Views.CommonView
{
    public class RoomListenersView : IControl
    {
        private readonly Lib.AppTab iAppTab;
        private readonly TabHandlers iHandlers;
        /// <summary>
        /// Passed to every item view as the master room, so its tile is the one shown without an
        /// unlink action.
        /// </summary>
        private readonly IStandardRoom iStandardRoom;
        private readonly IContainerControl iContainer;
        /// <summary>
        /// Owned by this view; null until CreateBinding runs and again after DisposeBindings.
        /// </summary>
        private ZoneReceiversWithoutSatellitesRooms iRoomList;
        private Lib.ModeratedBindingOrdered<IStandardRoom> iListenerBinding;

        /// <summary>
        /// Raised from the callback handed to the binding as its change notification.
        /// </summary>
        public event EventHandler<EventArgs> Changed;

        public RoomListenersView(Lib.AppTab aAppTab, IStandardRoom aStandardRoom)
        {
             iAppTab = aAppTab;
             iHandlers = aAppTab.TabHandler;
             iStandardRoom = aStandardRoom;
             iContainer = iHandlers.Handler.CreateContainer();
        }

        /// <summary>
        /// Create bindings for a zone sender
        /// </summary>
        /// <param name="aZoneSender">zone sender to be bound</param>
        public void CreateBinding(IZoneSender aZoneSender)
        {
            // Any earlier binding is torn down first, so repeated calls for different zone senders
            // never leave two lists feeding the same container.
            DisposeBindings();
            iRoomList = new ZoneReceiversWithoutSatellitesRooms(iAppTab.Network, aZoneSender);
            iListenerBinding = new Lib.ModeratedBindingOrdered<IStandardRoom>(iRoomList, iContainer, item =>
                {
                   var itemView = new RoomListenersItemView(iAppTab, iStandardRoom, item);
                   return itemView;
                }, () =>
                {
                   // Skips raising the event when nobody is subscribed.
                   if(Changed != null)
                   {
                       Changed(this, new EventArgs());
                   }
                },
                Config.kDefaultModeratedTimeout);
        }

        /// <summary>
        /// Dispose of all current watchers/bindings
        /// </summary>
        public void DisposeBindings()
        {
             // The tiles are cleared before the binding and list behind them are disposed.
             iContainer.Clear();
             if(iListenerBinding != null)
             {
                 iListenerBinding.Dispose();
                 iListenerBinding = null;
             }

             if(iRoomList != null)
             {
                iRoomList.Dispose();
                iRoomList = null;
             }
        }

        //IControl
        public string Id
        {
            get
            {
                return iContainer.Id;
            }
        }

        public void Dispose()
        {
            DisposeBindings();
            iContainer.Dispose();
            
            //always dispose last.  can be unhooked from both main rooms controller and a watchablelist
            if(iRoomList != null)
            {
                iRoomList.Dispose();
                iRoomList = null;
            }
            
        }

        /// <summary>
        /// An ordered watchable of the sender's listener rooms minus the satellites of the sender's
        /// room. Rooms are inserted at CalculateIndex rather than at the index the source reports,
        /// so the list stays in name order.
        /// </summary>
        private class ZoneReceiversWithoutSatellitesRooms : IWatchableOrdered<IStandardRoom>
        {
            /// <summary>
            /// Every public watchable member runs its call inside a Lock scope of this handler, and
            /// Dispose disposes it before anything else.
            /// </summary>
            private readonly DisposeHandler iDisposeHandler;
            private readonly IWatchableThread iThread;
            private readonly RoomsWatcher iRoomsWatcher; 
            private readonly RoomsWatcher iSatellitesWatcher;
            private readonly WatchableOrdered<IStandardRoom> iWatchableList;
            /// <summary>
            /// Satellite rooms seen so far. Any listener found in here is kept out of
            /// iWatchableList.
            /// </summary>
            private readonly List<IStandardRoom> iSatellites;
            /// <summary>
            /// Kept so SatelliteRemove can check whether a room that stops being a satellite is
            /// still listening.
            /// </summary>
            private readonly IWatchableOrdered<IStandardRoom> iListeners;

            public ZoneReceiversWithoutSatellitesRooms(IWatchableThread aThread, IZoneSender aZoneSender)
            {
                iDisposeHandler = new DisposeHandler();
                iThread = aThread;
                iSatellites = new List<IStandardRoom>();
                iWatchableList = new WatchableOrdered<IStandardRoom>(aThread);
                iListeners = aZoneSender.Listeners;
                // If adding a watcher reports the current items, listeners arrive before any
                // satellite is known. SatelliteAdd later removes those rooms again.
                iRoomsWatcher = new RoomsWatcher(aZoneSender.Listeners, RoomAdd, RoomRemove);
                iSatellitesWatcher = new RoomsWatcher(aZoneSender.Room.Satellites, SatelliteAdd, SatelliteRemove);
            }

            public void Dispose()
            {
                iDisposeHandler.Dispose();
                // The watchers are unhooked through iThread.Execute, the thread the inner list was
                // created with.
                iThread.Execute(() =>
                    {
                        iRoomsWatcher.Dispose();
                        iSatellitesWatcher.Dispose();
                    });
                iSatellites.Clear();
                iWatchableList.Dispose();
            }

            //IWatchableOrdered<IStandardRoom>
            public void AddWatcher(IOrderedWatcher<IStandardRoom> aWatcher)
            {
                using (iDisposeHandler.Lock())
                {
                    iWatchableList.AddWatcher(aWatcher);
                }
            }

            public void RemoveWatcher(IOrderedWatcher<IStandardRoom> aWatcher)
            {
                using (iDisposeHandler.Lock())
                {
                    iWatchableList.RemoveWatcher(aWatcher);
                }
            }

            public IEnumerable<IStandardRoom> Values
            {
                get
                {
                    IEnumerable<IStandardRoom> values;
                    using (iDisposeHandler.Lock())
                    {
                        // The values are read under the lock but returned after the lock scope
                        // ends.
                        values = iWatchableList.Values;
                    }
                    return values;
                }
            }

            public void Assert()
            {
                using (iDisposeHandler.Lock())
                {
                    iWatchableList.Assert();
                }
            }

            public void Execute(Action aAction)
            {
                using (iDisposeHandler.Lock())
                {
                    iWatchableList.Execute(aAction);
                }
            }

            public void Schedule(Action aAction)
            {
                using (iDisposeHandler.Lock())
                {
                    iWatchableList.Schedule(aAction);
                }
            }

            /// <summary>
            /// The source index is not used. Skipping satellites would make source indices differ
            /// from positions here, so the room is placed by name.
            /// </summary>
            private void RoomAdd(IStandardRoom aItem, uint aIndex)
            {
                //is this a satellite?
                if (iSatellites.Contains(aItem))
                {
                    return;
                }
                iWatchableList.Add(aItem, CalculateIndex(aItem));
            }

            private void RoomRemove(IStandardRoom aItem, uint aIndex)
            {
                //is this a satellite?
                if (iSatellites.Contains(aItem))
                {
                    // A satellite was never added, so there is nothing to remove.
                    return;
                }
                iWatchableList.Remove(aItem);
            }

            /// <summary>
            /// A room can be a listener before it is known as a satellite. It is pulled from the
            /// visible list and remembered, so later listener events for it are ignored.
            /// </summary>
            private void SatelliteAdd(IStandardRoom aItem, uint aIndex)
            {
                //was this room previously in the list
                if (iWatchableList.Values.Contains(aItem))
                { 
                    iWatchableList.Remove(aItem);
                }
                iSatellites.Add(aItem);
            }

            /// <summary>
            /// Re-adds the room only while it is still a listener of the zone.
            /// </summary>
            private void SatelliteRemove(IStandardRoom aItem, uint aIndex)
            {
                // Example: room B stops being a satellite while still listening, so it is removed
                // from iSatellites and inserted back at its name position. If it has also left the
                // listeners, it stays out.
                iSatellites.Remove(aItem);
                if (iListeners.Values.Contains(aItem) && !iWatchableList.Values.Contains(aItem))
                {
                    iWatchableList.Add(aItem, CalculateIndex(aItem));
                }
            }

            /// <summary>
            /// A linear scan that counts the leading items whose names are not greater than aItem's
            /// name. With Bath, Den and Hall present, Kitchen passes all three and gets 3, while
            /// Attic stops at Bath and gets 0. An equal name goes after the existing one. The
            /// result is correct only for a sorted list, which holds because every insert uses this
            /// index.
            /// </summary>
            private uint CalculateIndex(IStandardRoom aItem)
            {
                //watchable should always be ordered...
                uint fPosition = 0;
                foreach (IStandardRoom vItem in iWatchableList.Values)
                {
                    if (aItem.Name.CompareTo(vItem.Name) < 0)
                    {
                        break;
                    }
                    fPosition++;
                }
                return fPosition;
            }

            /// <summary>
            /// Subscribes itself to a room list when constructed and forwards only adds and removes
            /// to the given callbacks. Dispose unsubscribes it.
            /// </summary>
            private class RoomsWatcher : IOrderedWatcher<IStandardRoom>
            {
                private IWatchableOrdered<IStandardRoom> iRooms;
                private readonly Action<IStandardRoom, uint> iAdd;
                private readonly Action<IStandardRoom, uint> iRemove;

                public RoomsWatcher(IWatchableOrdered<IStandardRoom> aRooms, Action<IStandardRoom, uint> aAdd, Action<IStandardRoom, uint> aRemove)
                {
                    iRooms = aRooms;
                    iAdd = aAdd;
                    iRemove = aRemove;
                    iRooms.AddWatcher(this);
                }

                public void Dispose()
                {
                    iRooms.RemoveWatcher(this);
                }

                //IOrderedWatcher<IStandardRoom>
                public void OrderedOpen() { }

                public void OrderedInitialised() { }

                public void OrderedClose() { }

                public void OrderedAdd(IStandardRoom aItem, uint aIndex)
                {
                    iAdd(aItem, aIndex);
                }

                public void OrderedMove(IStandardRoom aItem, uint aFrom, uint aTo)
                {
                    throw new NotSupportedException(); //will never be ordering in this collection
                }

                public void OrderedRemove(IStandardRoom aItem, uint aIndex)
                {
                    iRemove(aItem, aIndex);
                }

            }
            

        }
    }
}

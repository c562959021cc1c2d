/*
 * Publishes an ordered, name-sorted list of rooms, filtered by the zone-enabled state of each
 * room. The adapter watches a source room list. For each room added, the injected factory creates
 * a per-room watcher that calls AddRoom or RemoveRoom as that room's ZoneReceiver or ZoneSender
 * becomes enabled or disabled. AddRoom keeps iList sorted by name and mirrors each change into
 * iWatchableList, the list that outside watchers see. When the adapter is built for a specific
 * room, that room is left out, and rooms are published only while its own zone sender is enabled.
 * Turning the sender off empties the published list, and turning it on republishes the kept rooms.
 * The public IWatchableOrdered members forward to iWatchableList under the dispose handler's lock.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;
using System.Threading;

namespace Peldevio.KazooLib.Widgets
{
    internal class ZoneRoomAdapter : IWatchableOrdered<IStandardRoom>, IOrderedWatcher<IStandardRoom>, IWatcher<IZoneSender>, IDisposable
    {
        /// <summary>
        /// Room-less form: iRoom stays null and no zone sender is watched, so every enabled room is
        /// published.
        /// </summary>
        public ZoneRoomAdapter(IWatchableThread aThread, IWatchableOrdered<IStandardRoom> aRooms, IWatcherFactory aFactory)
        {
            iDisposeHandler = new DisposeHandler();
            iThread = aThread;
            iRooms = aRooms;
            iFactory = aFactory;
            iRoomLookup = new Dictionary<IStandardRoom, IDisposable>();
            iList = new List<IStandardRoom>();
            iWatchableList = new WatchableOrdered<IStandardRoom>(iThread);
            iHasZoneSender = false;
            iZoneSender = null;
            iRoom = null;
            iRooms.AddWatcher(this);
        }
        /// <summary>
        /// Room-bound form: runs on the room's Network thread and watches the room's own zone
        /// sender. iHasZoneSender keeps its default of false until that sender's ItemOpen reports
        /// it.
        /// </summary>
        public ZoneRoomAdapter(IStandardRoom aRoom, IWatchableOrdered<IStandardRoom> aRooms, IWatcherFactory aFactory)
        {
            iDisposeHandler = new DisposeHandler();
            iThread = aRoom.Network;
            iRoom = aRoom;
            iFactory = aFactory;
            iZoneSender = aRoom.ZoneSender;
            iRooms = aRooms;
            iRoomLookup = new Dictionary<IStandardRoom, IDisposable>();
            iList = new List<IStandardRoom>();
            iWatchableList = new WatchableOrdered<IStandardRoom>(iThread);
            iZoneSender.AddWatcher(this);
            iRooms.AddWatcher(this);
        }

        /// <summary>
        /// Marks the adapter disposed first, so per-room watcher callbacks that arrive during
        /// teardown skip AddRoom and RemoveRoom. The watcher removals are queued through
        /// iThread.Execute, while the per-room watchers and the published list are released
        /// directly.
        /// </summary>
        public void Dispose()
        {
            iDisposeHandler.Dispose();
            iThread.Execute(() =>
            {
                iRooms.RemoveWatcher(this);
                if (iZoneSender != null)
                {
                    iZoneSender.RemoveWatcher(this);
                }
            });
            foreach (var kvp in iRoomLookup)
            {
                kvp.Value.Dispose();
            }
            iRoomLookup.Clear();
            iWatchableList.Dispose();
        }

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
                using (iDisposeHandler.Lock())
                {
                    return iWatchableList.Values;
                }
            }
        }
        public void Assert()
        {
            using (iDisposeHandler.Lock())
            {
                iWatchableList.Assert();
            }
        }

        public void Execute(System.Action aAction)
        {
            using (iDisposeHandler.Lock())
            {
                iWatchableList.Execute(aAction);
            }
        }

        public void Schedule(System.Action aAction)
        {
            using (iDisposeHandler.Lock())
            {
                iWatchableList.Schedule(aAction);
            }
        }

        public void OrderedOpen()
        {
        }

        public void OrderedInitialised()
        {
        }

        public void OrderedClose()
        {
        }

        /// <summary>
        /// The adapter's own room is never tracked. Dictionary.Add throws if the same room is added
        /// twice.
        /// </summary>
        public void OrderedAdd(IStandardRoom aItem, uint aIndex)
        {
            if (aItem == iRoom)
            {
                return;
            }
            // The factory chooses whether a room is filtered on its receiver or its sender, and
            // the returned watcher is owned here until OrderedRemove or Dispose.
            iRoomLookup.Add(aItem, iFactory.Create(aItem, this));
        }

        /// <summary>
        /// Published order comes from room names, so a move in the source list has no meaning here
        /// and is rejected with NotSupportedException.
        /// </summary>
        public void OrderedMove(IStandardRoom aItem, uint aFrom, uint aTo)
        {
            throw new NotSupportedException();
        }

        public void OrderedRemove(IStandardRoom aItem, uint aIndex)
        {
            if (aItem == iRoom)
            {
                return;
            }
            // The indexer throws KeyNotFoundException for a room that was never added.
            iRoomLookup[aItem].Dispose();
            iRoomLookup.Remove(aItem);
        }

        public void ItemOpen(string aId, IZoneSender aValue)
        {
            iHasZoneSender = aValue.Enabled;
        }

        /// <summary>
        /// On enabled→disabled the published list is emptied, but iList keeps the rooms. On
        /// disabled→enabled iList is republished in order; for example, [Den, Hall] becomes
        /// Add(Den, 0) then Add(Hall, 1).
        /// </summary>
        public void ItemUpdate(string aId, IZoneSender aValue, IZoneSender aPrevious)
        {
            iHasZoneSender = aValue.Enabled;
            if (aPrevious.Enabled && !aValue.Enabled)
            {
                iWatchableList.Clear();
            }
            if (!aPrevious.Enabled && aValue.Enabled)
            {
                var index = 0u;
                foreach (var room in iList)
                {
                    iWatchableList.Add(room, index++);
                }
            }
        }

        public void ItemClose(string aId, IZoneSender aValue)
        {
        }

        /// <summary>
        /// The insertion index is the position of the first existing room whose name sorts after
        /// the new one. For example, adding "Hall" to [Den, Kitchen] passes Den and stops at
        /// Kitchen, giving index 1 and [Den, Hall, Kitchen]. Equal names go after the existing
        /// ones. String.CompareTo uses a culture-sensitive comparison.
        /// </summary>
        internal void AddRoom(IStandardRoom aRoom)
        {
            iDisposeHandler.WhenNotDisposed(() =>
            {
                var index = 0u;
                foreach (var room in iList)
                {
                    if (aRoom.Name.CompareTo(room.Name) < 0)
                    {
                        break;
                    }
                    ++index;
                }
                iList.Insert((int)index, aRoom);
                // A room is published when there is no own room, or while the own room's zone
                // sender is enabled. Otherwise it is kept only in iList for later republishing.
                if (iHasZoneSender || iRoom == null)
                {
                    iWatchableList.Add(aRoom, index);
                }
            });
        }

        /// <summary>
        /// List.Remove drops the first matching entry and does nothing if the room is absent.
        /// </summary>
        internal void RemoveRoom(IStandardRoom aRoom)
        {
            iDisposeHandler.WhenNotDisposed(() =>
            {
                iList.Remove(aRoom);
                if (iHasZoneSender || iRoom == null)
                {
                    iWatchableList.Remove(aRoom);
                }
            });
        }

        /// <summary>
        /// Tracks one room's zone receiver and reports to the adapter only the transitions of its
        /// Enabled flag.
        /// </summary>
        class ZoneReceiverWatcher : IWatcher<IZoneReceiver>, IDisposable
        {
            public ZoneReceiverWatcher(IStandardRoom aRoom, ZoneRoomAdapter aAdapter)
            {
                iRoom = aRoom;
                iAdapter = aAdapter;
                iRoom.ZoneReceiver.AddWatcher(this);
            }

            public void Dispose()
            {
                iRoom.ZoneReceiver.RemoveWatcher(this);
            }

            public void ItemOpen(string aId, IZoneReceiver aValue)
            {
                if (aValue.Enabled)
                {
                    iAdapter.AddRoom(iRoom);
                }
            }

            /// <summary>
            /// An update removes the room when it was enabled and adds it back when it still is, so
            /// an enabled room is re-sorted on every update.
            /// </summary>
            public void ItemUpdate(string aId, IZoneReceiver aValue, IZoneReceiver aPrevious)
            {
                if (aPrevious.Enabled)
                {
                    iAdapter.RemoveRoom(iRoom);
                }
                if (aValue.Enabled)
                {
                    iAdapter.AddRoom(iRoom);
                }
            }

            /// <summary>
            /// Closing removes the room only if it was enabled, matching the fact that only enabled
            /// rooms were added.
            /// </summary>
            public void ItemClose(string aId, IZoneReceiver aValue)
            {
                if (aValue.Enabled)
                {
                    iAdapter.RemoveRoom(iRoom);
                }
            }

            private readonly IStandardRoom iRoom;
            private readonly ZoneRoomAdapter iAdapter;
        }
        /// <summary>
        /// Same transitions as ZoneReceiverWatcher, but driven by the room's zone sender instead.
        /// </summary>
        class ZoneSenderWatcher : IWatcher<IZoneSender>, IDisposable
        {
            public ZoneSenderWatcher(IStandardRoom aRoom, ZoneRoomAdapter aAdapter)
            {
                iRoom = aRoom;
                iAdapter = aAdapter;
                iRoom.ZoneSender.AddWatcher(this);
            }

            public void Dispose()
            {
                iRoom.ZoneSender.RemoveWatcher(this);
            }

            public void ItemOpen(string aId, IZoneSender aValue)
            {
                if (aValue.Enabled)
                {
                    iAdapter.AddRoom(iRoom);
                }
            }

            public void ItemUpdate(string aId, IZoneSender aValue, IZoneSender aPrevious)
            {
                if (aPrevious.Enabled)
                {
                    iAdapter.RemoveRoom(iRoom);
                }
                if (aValue.Enabled)
                {
                    iAdapter.AddRoom(iRoom);
                }
            }

            public void ItemClose(string aId, IZoneSender aValue)
            {
                if (aValue.Enabled)
                {
                    iAdapter.RemoveRoom(iRoom);
                }
            }

            private readonly IStandardRoom iRoom;
            private readonly ZoneRoomAdapter iAdapter;
        }

        /// <summary>
        /// Lets the creator of the adapter pick which zone role decides whether a room is listed.
        /// </summary>
        public interface IWatcherFactory
        {
            IDisposable Create(IStandardRoom aRoom, ZoneRoomAdapter aAdapter);
        }

        public class WatcherFactoryReceiver : IWatcherFactory
        {
            public IDisposable Create(IStandardRoom aRoom, ZoneRoomAdapter aAdapter)
            {
                return new ZoneReceiverWatcher(aRoom, aAdapter);
            }
        }

        public class WarcherFactorySender : IWatcherFactory
        {
            public IDisposable Create(IStandardRoom aRoom, ZoneRoomAdapter aAdapter)
            {
                return new ZoneSenderWatcher(aRoom, aAdapter);
            }
        }

        /// <summary>
        /// iList holds every enabled room in name order, whether or not it is published.
        /// iWatchableList holds only the subset that outside watchers see.
        /// </summary>
        private readonly DisposeHandler iDisposeHandler;
        private readonly IWatchableThread iThread;
        private readonly IStandardRoom iRoom;
        private readonly IWatchable<IZoneSender> iZoneSender;
        private readonly IWatchableOrdered<IStandardRoom> iRooms;
        private readonly WatchableOrdered<IStandardRoom> iWatchableList;
        /// <summary>
        /// Per-room watchers keyed by room; the adapter disposes them on OrderedRemove and in
        /// Dispose.
        /// </summary>
        private readonly Dictionary<IStandardRoom, IDisposable> iRoomLookup;
        private readonly List<IStandardRoom> iList;
        private readonly IWatcherFactory iFactory;
        /// <summary>
        /// Mirrors the Enabled flag of the own room's zone sender and is updated only by this
        /// adapter's ItemOpen and ItemUpdate.
        /// </summary>
        private Boolean iHasZoneSender;
    }
}

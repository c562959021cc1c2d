/*
 * Watches the unordered topology rooms and keeps one StandardRoom per room in a lookup from which
 * both published lists are rebuilt. Every add or remove syncs the full list, reruns Evaluate to
 * recompute satellites and the multiroom flag, and republishes the registrations of all rooms'
 * groups; rooms also call Evaluate themselves through the callback given to Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ohLog;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The rooms of the topology as the app uses them, sorted by name, with who listens to whom.
    /// Made, used and disposed on the network's thread.
    /// </summary>
    public class StandardHouse : IStandardHouse, IUnorderedWatcher<ITopologyRoom>, IDisposable
    {
        private readonly ITopologyNetwork iNetwork;
        private readonly IWatchableUnordered<ITopologyRoom> iTopologyRooms;
        private readonly ILog iLog;
        /// <summary>
        /// All rooms except satellites; RoomsAvailable below holds every room.
        /// </summary>
        private readonly WatchableOrdered<IStandardRoom> iRooms;
        private readonly WatchableOrdered<IStandardRoom> iRoomsAvailable;
        private readonly WatchableFollower<bool> iHasMultiroom;
        private readonly Watchable<IEnumerable<ITopologyRegistration>> iRegistrations;
        private readonly Dictionary<ITopologyRoom, StandardRoom> iRoomLookup;

        public StandardHouse(ITopologyNetwork aNetwork, IWatchableUnordered<ITopologyRoom> aRooms, ILog aLog)
        {
            iNetwork = aNetwork;
            iTopologyRooms = aRooms;
            iLog = aLog;
            iRooms = new WatchableOrdered<IStandardRoom>(aNetwork);
            iRoomsAvailable = new WatchableOrdered<IStandardRoom>(aNetwork);
            iHasMultiroom = new WatchableFollower<bool>(aNetwork, "HasMultiroom", false);
            iRegistrations = new Watchable<IEnumerable<ITopologyRegistration>>(aNetwork, "Registrations", new ITopologyRegistration[0]);
            iRoomLookup = new Dictionary<ITopologyRoom, StandardRoom>();
            // Registering last means every field is set before the collection reports any room.
            iTopologyRooms.AddWatcher(this);
        }

        public ITopologyNetwork Network { get { return iNetwork; } }
        public IWatchable<bool> HasMultiroom { get { return iHasMultiroom.Watchable; } }
        public IWatchableOrdered<IStandardRoom> Rooms { get { return iRooms; } }
        public IWatchableOrdered<IStandardRoom> RoomsAvailable { get { return iRoomsAvailable; } }
        public IWatchable<IEnumerable<ITopologyRegistration>> Registrations { get { return iRegistrations; } }

        /// <summary>
        /// Open, initialised and close need no work; rooms are handled one at a time in add and
        /// remove.
        /// </summary>
        public void UnorderedOpen()
        {
        }

        public void UnorderedInitialised()
        {
        }

        public void UnorderedClose()
        {
        }

        public void UnorderedAdd(ITopologyRoom aItem)
        {
            iLog.Write("StandardHouse: room {0} added", aItem.Name);
            var room = new StandardRoom(this, aItem.Name, aItem.Group);
            // Dictionary.Add throws if the same topology room is added twice.
            iRoomLookup.Add(aItem, room);
            Sync(iRoomsAvailable, iRoomLookup.Values);
            room.Start(Evaluate);
            Evaluate();
            iRegistrations.Update(iRoomLookup.Values.Select(r => r.Group.Registration).ToArray());
        }

        public void UnorderedRemove(ITopologyRoom aItem)
        {
            iLog.Write("StandardHouse: room {0} removed", aItem.Name);
            // The indexer throws KeyNotFoundException for a room that was never added.
            var room = iRoomLookup[aItem];
            iRoomLookup.Remove(aItem);
            Sync(iRoomsAvailable, iRoomLookup.Values);
            Evaluate();
            iRegistrations.Update(iRoomLookup.Values.Select(r => r.Group.Registration).ToArray());
            // Removed is called only after the room has left the lookup, so the evaluation above
            // already excludes it.
            room.Removed();
        }

        internal StandardRoom RoomOf(ITopologyGroup aGroup)
        {
            // Null when no room has that group.
            return iRoomLookup.Values.FirstOrDefault(r => r.Group == aGroup);
        }

        /// <summary>
        /// Works out every room's sender, receiver, listeners and satellites again, then which
        /// rooms are not satellites.
        /// </summary>
        private void Evaluate()
        {
            // Two passes over one snapshot of the rooms: every EvaluateReceiver call runs after
            // all rooms have had EvaluateSender.
            var rooms = iRoomLookup.Values.ToArray();
            foreach (var room in rooms)
            {
                room.EvaluateSender();
            }
            foreach (var room in rooms)
            {
                room.EvaluateReceiver();
            }
            Sync(iRooms, rooms.Where(r => !r.IsSatellite));
            // True only with two or more rooms and at least one enabled zone sender, so a lone
            // room with an enabled sender gives false.
            iHasMultiroom.Set(rooms.Length > 1 && rooms.Any(r => r.ZoneSender.Value.Enabled));
        }

        /// <summary>
        /// Makes the list hold aWanted, kept in name order.
        /// </summary>
        internal static void Sync(WatchableOrdered<IStandardRoom> aList, IEnumerable<IStandardRoom> aWanted)
        {
            var wanted = aWanted.ToList();
            foreach (var room in aList.Values.Where(r => !wanted.Contains(r)))
            {
                aList.Remove(room);
            }
            foreach (var room in wanted.Where(r => !aList.Values.Contains(r)))
            {
                // Index is the number of entries whose name sorts strictly before, ignoring case:
                // adding bath to [Den, Kitchen] gives 0, and a name equal to an existing one goes
                // before it.
                var index = aList.Values.Count(r => string.Compare(r.Name, room.Name, StringComparison.OrdinalIgnoreCase) < 0);
                aList.Add(room, (uint)index);
            }
        }

        public void Dispose()
        {
            // Unwatching first stops further add and remove calls while rooms are being torn down.
            iTopologyRooms.RemoveWatcher(this);
            foreach (var room in iRoomLookup.Values)
            {
                room.Removed();
            }
            iRoomLookup.Clear();
            iRooms.Dispose();
            iRoomsAvailable.Dispose();
            iHasMultiroom.Dispose();
            iRegistrations.Dispose();
        }
    }
}

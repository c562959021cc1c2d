/*
 * Builds the fourth layer by gathering Topology3 groups into rooms keyed by room name. Added
 * appends a group to an existing room, or creates and publishes a new room. Removed takes the
 * group out, and removes and disposes the room once it has no groups. A room's group list is
 * always replaced by a new array rather than changed in place, so each change is a single update
 * of the room's watchable.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyreTro.Os.App;
using ohLog;

namespace CyreTro.Os
{
    /// <summary>
    /// Layer 4: the rooms, each holding the groups that name it in the order they were found. A
    /// room goes with its last group.
    /// </summary>
    public class Topology4 : IDisposable
    {
        private readonly Topology3 iTopology3;
        private readonly TopologyNetwork iNetwork;
        private readonly ILog iLog;
        private readonly Dictionary<string, Topology4Room> iRooms;
        private readonly WatchableUnordered<Topology4Room> iWatchable;
        private readonly UnorderedWatcher<Topology3Group> iWatcher;

        public Topology4(Topology3 aTopology3, ILog aLog)
        {
            iTopology3 = aTopology3;
            iNetwork = aTopology3.TopologyNetwork;
            iLog = aLog;
            iRooms = new Dictionary<string, Topology4Room>();
            iWatchable = new WatchableUnordered<Topology4Room>(iNetwork.Thread);
            iWatcher = new UnorderedWatcher<Topology3Group>(Added, Removed);
            iNetwork.Thread.Execute(() => iTopology3.Groups.AddWatcher(iWatcher));
        }

        internal TopologyNetwork TopologyNetwork
        {
            get { return iNetwork; }
        }

        internal IWatchableUnordered<Topology4Room> Rooms
        {
            get { return iWatchable; }
        }

        private void Added(Topology3Group aItem)
        {
            var name = aItem.Registration.Room;
            Topology4Room room;
            if (iRooms.TryGetValue(name, out room))
            {
                // Example: a room holding A that gains B now holds A and then B.
                room.SetGroups(room.Groups.Value.Concat(new[] { aItem }).ToArray());
            }
            else
            {
                iLog.Write("Topology4: room {0} added", name);
                room = new Topology4Room(iNetwork.Thread, name, aItem);
                iRooms.Add(name, room);
                iWatchable.Add(room);
            }
        }

        private void Removed(Topology3Group aItem)
        {
            // The room is found by the name the group reports now, which must be the name it was
            // added under.
            var name = aItem.Registration.Room;
            var room = iRooms[name];
            // Removing the only group leaves this empty, which removes the room.
            var groups = room.Groups.Value.Where(g => g != aItem).ToArray();
            if (groups.Length > 0)
            {
                room.SetGroups(groups);
            }
            else
            {
                iLog.Write("Topology4: room {0} removed", name);
                iRooms.Remove(name);
                iWatchable.Remove(room);
                room.Dispose();
            }
        }

        public void Dispose()
        {
            iNetwork.Thread.Execute(() =>
            {
                iTopology3.Groups.RemoveWatcher(iWatcher);
                foreach (var room in iRooms.Values)
                {
                    room.Dispose();
                }
                iRooms.Clear();
                iWatchable.Dispose();
            });
        }
    }

    internal class Topology4Room : IDisposable
    {
        private readonly Watchable<IList<Topology3Group>> iGroups;

        public Topology4Room(IWatchableThread aThread, string aName, Topology3Group aGroup)
        {
            Name = aName;
            // The watchable is named after the room and starts with the group that created it.
            iGroups = new Watchable<IList<Topology3Group>>(aThread, aName, new[] { aGroup });
        }

        public string Name { get; private set; }

        public IWatchable<IList<Topology3Group>> Groups
        {
            get { return iGroups; }
        }

        public void SetGroups(IList<Topology3Group> aGroups)
        {
            iGroups.Update(aGroups);
        }

        public void Dispose()
        {
            iGroups.Dispose();
        }
    }
}

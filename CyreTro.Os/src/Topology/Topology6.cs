/*
 * Publishes one ITopologyRoom per Topology4 room, built from the room's name and the first of its
 * groups. For each room it binds to the room's group list. When the group at the head of that list
 * differs from the one the current room object holds, the old object is removed from the watchable
 * and a new one is added. Watchers therefore see a remove and then an add, never a change in
 * place. Entry keeps the binding and the current room object for each Topology4 room, and Removed
 * and Dispose release the bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyreTro.Os.App;
using ohLog;

namespace CyreTro.Os
{
    /// <summary>
    /// Layer 6: the rooms as the apps see them, each standing on the first group found in it. When
    /// that group goes and another remains, the room is removed and comes again on the other.
    /// </summary>
    public class Topology6 : IDisposable
    {
        private readonly Topology5 iTopology5;
        private readonly IWatchableThread iThread;
        private readonly Dictionary<Topology4Room, Entry> iRooms;
        private readonly WatchableUnordered<ITopologyRoom> iWatchable;
        private readonly UnorderedWatcher<Topology4Room> iWatcher;

        public Topology6(Topology5 aTopology5, ILog aLog)
        {
            iTopology5 = aTopology5;
            // Topology5.Network serves as the thread because NetworkView forwards Assert, Schedule
            // and Execute to the network thread.
            iThread = aTopology5.Network;
            iRooms = new Dictionary<Topology4Room, Entry>();
            iWatchable = new WatchableUnordered<ITopologyRoom>(iThread);
            iWatcher = new UnorderedWatcher<Topology4Room>(Added, Removed);
            iThread.Execute(() => iTopology5.Rooms.AddWatcher(iWatcher));
        }

        public IWatchableUnordered<ITopologyRoom> Rooms
        {
            get { return iWatchable; }
        }

        private void Added(Topology4Room aItem)
        {
            var entry = new Entry();
            iRooms.Add(aItem, entry);
            entry.Binding = new Binding<IList<Topology3Group>>(aItem.Groups, groups =>
            {
                // The room always stands on the group at index 0; First() throws on an empty list.
                var group = groups.First();
                // Groups are compared by reference. For example, going from [A, B] to [A] keeps
                // the room, while going from [A, B] to [B] removes the room on A and adds a new
                // room on B.
                if (entry.Room == null || entry.Room.Group != group)
                {
                    if (entry.Room != null)
                    {
                        iWatchable.Remove(entry.Room);
                    }
                    entry.Room = new TopologyRoom(aItem.Name, group);
                    iWatchable.Add(entry.Room);
                }
            });
        }

        private void Removed(Topology4Room aItem)
        {
            // The indexer throws on a room with no entry; Added records every room it is given, so
            // a room removed after it was added always has one.
            var entry = iRooms[aItem];
            iRooms.Remove(aItem);
            // The binding is disposed before the room object is withdrawn, so no late group change
            // can add a new room for it.
            entry.Binding.Dispose();
            iWatchable.Remove(entry.Room);
        }

        public void Dispose()
        {
            iThread.Execute(() =>
            {
                iTopology5.Rooms.RemoveWatcher(iWatcher);
                foreach (var entry in iRooms.Values)
                {
                    entry.Binding.Dispose();
                }
                iRooms.Clear();
                // Room objects are not removed one by one here; disposing the watchable clears its
                // watchers.
                iWatchable.Dispose();
            });
        }

        private class Entry
        {
            public IDisposable Binding;
            public TopologyRoom Room;
        }

        private class TopologyRoom : ITopologyRoom
        {
            public TopologyRoom(string aName, ITopologyGroup aGroup)
            {
                Name = aName;
                Group = aGroup;
            }

            public string Name { get; private set; }
            public ITopologyGroup Group { get; private set; }
        }
    }
}

/*
 * Keeps one current room controller for a house and reports each change to a selection callback.
 * The house's rooms collection drives it: an added room is selected when no room option is
 * recorded or its name matches the option. When the option's room is removed, the selection is
 * cleared, or, if that room is still listed as available, it moves to the room found by following
 * its zone senders. The recorded option comes from the platform runner's room option and from a
 * "room" query parameter, and the query also switches at once to a matching existing room.
 */
using ohLog;
using CyreTro.Os.App;
using CyreTro.Runner.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Peldevio.KazooLib.Lib
{
    public class Rooms : IOrderedWatcher<IStandardRoom>, IDisposable
    {
        public event Action<IRoomController> iRoomSelected
        {
            add { iRoomSelectedHandler += value; }
            remove { iRoomSelectedHandler -= value; }
        }

        /// <summary>
        /// Mirrors the house's available-rooms collection as an unordered list; indices and moves
        /// are ignored, so only membership can be asked about.
        /// </summary>
        private class RoomsAvailable : IOrderedWatcher<IStandardRoom>, IDisposable
        {
            private IStandardHouse iHouse;
            private List<IStandardRoom> iRooms;

            public RoomsAvailable(IStandardHouse aHouse)
            {
                iHouse = aHouse;
                iRooms = new List<IStandardRoom>();
                iHouse.RoomsAvailable.AddWatcher(this);
            }

            public void Dispose()
            {
                iHouse.RoomsAvailable.RemoveWatcher(this);
                iRooms.Clear();
            }

            public bool IsAvailable(IStandardRoom aRoom)
            {
                return iRooms.Contains(aRoom);
            }

            public bool IsAvailable(string aName)
            {
                foreach (var room in iRooms)
                {
                    if (room.Name == aName)
                    {
                        return true;
                    }
                }

                return false;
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

            public void OrderedAdd(IStandardRoom aItem, uint aIndex)
            {
                iRooms.Add(aItem);
            }

            public void OrderedMove(IStandardRoom aItem, uint aFrom, uint aTo)
            {
            }

            public void OrderedRemove(IStandardRoom aItem, uint aIndex)
            {
                iRooms.Remove(aItem);
            }
        }

        public IStandardHouse House { get { return iHouse; } }

        public Rooms(IStandardHouse aHouse, Action<IRoomController> aRoomSelected, IPlatformRunnerOptions aPlatformRunnerOptions, ILog aLog)
        {
            iHouse = aHouse;
            iRoomSelectedHandler = aRoomSelected;
            iPlatformRunnerOptions = aPlatformRunnerOptions;
            iLog = aLog;
            iRoomsAvailable = new RoomsAvailable(aHouse);

            // Only records the name. Unlike the query binding, it doesn't change the current room
            // itself, so the name takes effect on the next add or remove.
            iRoomOptionBinding = new Binding<string>(aPlatformRunnerOptions.WatchableRoomOption, (string room) =>
            {
                iCurrentRoomOption = room;
            });

            iQueryRoomBinding = new Binding<IQueryOptions>(aPlatformRunnerOptions.WatchableQueryOption, (IQueryOptions aQuery) =>
            {
                if (aQuery.Contains("room"))
                {
                    string room = aQuery["room"];
                    iCurrentRoomOption = room;
                    aPlatformRunnerOptions.SetRoomOption(room);

                    // Takes the first room in the house with that name. If none exists, only the
                    // option is stored, and a later OrderedAdd of that name selects it.
                    IStandardRoom standardRoom = null;
                    foreach (var r in iHouse.Rooms.Values)
                    {
                        if (r.Name == room)
                        {
                            standardRoom = r;
                            break;
                        }
                    }

                    if (standardRoom != null)
                    {
                        // Compared by name so that repeating the same query doesn't replace the
                        // controller for the room that is already current.
                        if ((iCurrentRoom == null) || (iCurrentRoom.Name != standardRoom.Name))
                        {
                            SetCurrentRoom(new RoomController(aHouse, standardRoom, aLog));
                        }
                    }
                }
            });

            // Registered after the fields and bindings are set, so any add notification already
            // finds iCurrentRoomOption and iRoomsAvailable in place.
            iHouse.Rooms.AddWatcher(this);
        }

        public void SetCurrentRoom(IRoomController aCurrentRoom)
        {
            // The old room is unjoined first so that its later removal no longer runs RoomRemoved,
            // which would clear whatever controller is current by then.
            if (iCurrentRoom != null)
            {
                iCurrentRoom.StandardRoom.Unjoin(RoomRemoved);
            }

            if (aCurrentRoom != null)
            {
                iPlatformRunnerOptions.SetRoomOption(aCurrentRoom.Name);
                aCurrentRoom.StandardRoom.Join(RoomRemoved);
            }

            // Listeners get the new controller, or null, before the old one is disposed.
            // iCurrentRoom still holds the old controller during this call because it is assigned
            // last.
            iRoomSelectedHandler(aCurrentRoom);

            if (iCurrentRoom != null)
            {
                iCurrentRoom.Dispose();
            }

            iCurrentRoom = aCurrentRoom;
        }

        /// <summary>
        /// Called through Join when the current room's StandardRoom goes away. Listeners are
        /// given null, and iCurrentRoom is left null.
        /// </summary>
        private void RoomRemoved()
        {
            iRoomSelectedHandler(null);
            iCurrentRoom.Dispose();
            iCurrentRoom = null;
        }

        public void OrderedAdd(IStandardRoom aItem, uint aIndex)
        {
            // A null or empty option accepts any added room; otherwise only the room whose name
            // equals the option is selected.
            if (string.IsNullOrEmpty(iCurrentRoomOption) || aItem.Name == iCurrentRoomOption)
            {
                SetCurrentRoom(new RoomController(iHouse, aItem, iLog));
            }
        }

        public void OrderedClose()
        {
        }

        public void OrderedInitialised()
        {
        }

        public void OrderedMove(IStandardRoom aItem, uint aFrom, uint aTo)
        {
        }

        public void OrderedOpen()
        {
        }

        public void OrderedRemove(IStandardRoom aItem, uint aIndex)
        {
            if (aItem.Name == iCurrentRoomOption)
            {
                // Still available means the room stays selectable through another room, so the end
                // of its sender chain is selected instead.
                if (!iRoomsAvailable.IsAvailable(aItem))
                {
                    SetCurrentRoom(null);
                }
                else
                {
                    SetCurrentRoom(new RoomController(iHouse, FindSenderRoom(aItem, aItem), iLog));
                }
            }
        }

        public void Dispose()
        {
            // The watcher and bindings are removed first so that no add, remove or option change
            // arrives while SetCurrentRoom(null) notifies listeners with null and disposes the
            // current controller.
            iHouse.Rooms.RemoveWatcher(this);
            iRoomOptionBinding.Dispose();
            iQueryRoomBinding.Dispose();
            SetCurrentRoom(null);
            iRoomsAvailable.Dispose();
        }

        /// <summary>
        /// Follows ZoneReceiver sender rooms from aRoom until a room has no sender or its sender is
        /// aRootRoom, then returns that room. Example: A receives from B, B from C, and C from
        /// nothing, so FindSenderRoom(A, A) returns C; if C's sender were A, it would also stop at
        /// C.
        /// </summary>
        private IStandardRoom FindSenderRoom(IStandardRoom aRootRoom, IStandardRoom aRoom)
        {
            IZoneSender sender = aRoom.ZoneReceiver.Value.ZoneSender;

            if ((sender != null) && (sender.Room != aRootRoom))
            {
                return FindSenderRoom(aRootRoom, sender.Room);
            }

            return aRoom;
        }

        private readonly IStandardHouse iHouse;
        private readonly IPlatformRunnerOptions iPlatformRunnerOptions;
        private readonly ILog iLog;
        private readonly Binding<string> iRoomOptionBinding;
        private readonly Binding<IQueryOptions> iQueryRoomBinding;
        private readonly RoomsAvailable iRoomsAvailable;
        private IRoomController iCurrentRoom;
        /// <summary>
        /// The last room name from the option or the query; null or empty lets any added room be
        /// selected.
        /// </summary>
        private string iCurrentRoomOption;
        private Action<IRoomController> iRoomSelectedHandler;
    }
}

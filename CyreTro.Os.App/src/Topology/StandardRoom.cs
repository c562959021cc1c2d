/*
 * Represents one room over its topology group. It mirrors the group's standby as a three-valued
 * state and works out which rooms listen to it, which are its satellites and which room's sender
 * it receives. Start hooks the group's watchables to a change callback from the caller;
 * EvaluateSender and EvaluateReceiver recompute the derived state and are public so that caller
 * can run them. Zone sender and receiver values are replaced with new objects only when their
 * content changes. Controllers made here read the group directly, and Removed tells joined parties
 * before disposing its bindings and watchables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A room of the house over the product that stands for it. The watchers and controllers made
    /// for it reach the product's services through Group.
    /// </summary>
    internal class StandardRoom : IStandardRoom
    {
        private readonly StandardHouse iHouse;
        private readonly WatchableFollower<EStandby> iStandby;
        private readonly WatchableOrdered<IStandardRoom> iSatellites;
        private readonly WatchableOrdered<IStandardRoom> iListeners;
        private readonly WatchableFollower<bool> iHasListeners;
        /// <summary>
        /// Replaced wholesale rather than changed in place, so watchers see an update only when
        /// Enabled or the linked sender differs.
        /// </summary>
        private readonly Watchable<IZoneSender> iZoneSender;
        private readonly Watchable<IZoneReceiver> iZoneReceiver;
        /// <summary>
        /// Callbacks registered with Join; each one runs once in Removed.
        /// </summary>
        private readonly List<Action> iJoined;
        private readonly List<IDisposable> iBindings;
        /// <summary>
        /// True from SetStandby(true) until the group reports standby, which gives KPendingStandby
        /// in between.
        /// </summary>
        private bool iPendingStandby;

        public StandardRoom(StandardHouse aHouse, string aName, ITopologyGroup aGroup)
        {
            iHouse = aHouse;
            Name = aName;
            Group = aGroup;
            var thread = aHouse.Network;
            iStandby = new WatchableFollower<EStandby>(thread, "Standby", EStandby.KOn);
            iSatellites = new WatchableOrdered<IStandardRoom>(thread);
            iListeners = new WatchableOrdered<IStandardRoom>(thread);
            iHasListeners = new WatchableFollower<bool>(thread, "HasListeners", false);
            // Starts enabled when the group already has a sender.
            iZoneSender = new Watchable<IZoneSender>(thread, "ZoneSender", new RoomZoneSender(this, aGroup.Sender.Value != null));
            // Starts with no linked sender; EvaluateReceiver fills it in.
            iZoneReceiver = new Watchable<IZoneReceiver>(thread, "ZoneReceiver", new RoomZoneReceiver(aGroup.Receiver != null, null));
            iJoined = new List<Action>();
            iBindings = new List<IDisposable>();
        }

        public string Name { get; private set; }
        public ITopologyGroup Group { get; private set; }
        public ITopologyNetwork Network { get { return iHouse.Network; } }
        public IWatchable<EStandby> Standby { get { return iStandby.Watchable; } }
        public IWatchable<ITopologySource> Source { get { return Group.Source; } }
        public IWatchableOrdered<IStandardRoom> Satellites { get { return iSatellites; } }
        public IWatchableOrdered<IStandardRoom> Listeners { get { return iListeners; } }
        public IWatchable<bool> HasListeners { get { return iHasListeners.Watchable; } }
        public IWatchable<IZoneSender> ZoneSender { get { return iZoneSender; } }
        public IWatchable<IZoneReceiver> ZoneReceiver { get { return iZoneReceiver; } }

        /// <summary>
        /// A satellite has no source of its own to show but its receiver, which is set to another room's
        /// sender; it stays that room's satellite while stopped.
        /// </summary>
        public bool IsSatellite
        {
            // Scans every available room, so the cost grows with the house; the cast requires
            // every available room to be a StandardRoom.
            get { return iHouse.RoomsAvailable.Values.Any(r => IsSatelliteOf((StandardRoom)r)); }
        }

        private bool IsSatelliteOf(StandardRoom aRoom)
        {
            var sender = aRoom.Group.Sender.Value;
            // True when aRoom is another room with a sender, this room has a receiver whose Uri
            // matches that sender's Uri, and every visible source here is a Receiver. All over an
            // empty set is true, so a room showing no visible sources also counts as a satellite
            // once the Uri matches.
            return aRoom != this && sender != null && Group.Receiver != null && Group.Receiver.Uri.Value == sender.Uri
                && Group.Sources.Value.Where(s => s.Visible).All(s => s.Type == "Receiver");
        }

        /// <summary>
        /// From here on aChanged runs whenever what the house works out for this room may change.
        /// </summary>
        public void Start(Action aChanged)
        {
            // Standby changes are handled inside the room, while the other four bindings go to the
            // caller's aChanged. All of them stay in iBindings until Removed.
            iBindings.Add(new Binding<bool>(Group.Standby, s => EvaluateStandby()));
            iBindings.Add(new Binding<ITopologySender>(Group.Sender, s => aChanged()));
            iBindings.Add(new Binding<ITopologyGroup>(Group.ListeningTo, g => aChanged()));
            iBindings.Add(new Binding<IEnumerable<ITopologyGroup>>(Group.Listeners, g => aChanged()));
            iBindings.Add(new Binding<IEnumerable<ITopologySource>>(Group.Sources, s => aChanged()));
        }

        public void EvaluateSender()
        {
            // A new RoomZoneSender is made only when Enabled flips; rooms listening to this one
            // then see a different sender object in EvaluateReceiver.
            var enabled = Group.Sender.Value != null;
            if (iZoneSender.Value.Enabled != enabled)
            {
                iZoneSender.Update(new RoomZoneSender(this, enabled));
            }
        }

        public void EvaluateReceiver()
        {
            // Listener groups that map to no room in the house are dropped before syncing.
            var listeners = Group.Listeners.Value.Select(g => iHouse.RoomOf(g)).Where(r => r != null).ToArray();
            // Sync brings the ordered list into line with the array; ZoneVolumeController watches
            // this list and rebinds on its adds and removes.
            StandardHouse.Sync(iListeners, listeners);
            iHasListeners.Set(listeners.Length > 0);
            // Satellites are the rooms for which IsSatelliteOf holds against this room, worked out
            // from the whole house each time.
            StandardHouse.Sync(iSatellites, iHouse.RoomsAvailable.Values.Cast<StandardRoom>().Where(r => r.IsSatelliteOf(this)));
            var sender = iHouse.RoomOf(Group.ListeningTo.Value);
            // Null when the group is not listening to anyone or its sending group maps to no room.
            var zoneSender = (sender == null) ? null : sender.ZoneSender.Value;
            // Compared by reference, so a new sender object made by EvaluateSender on the other
            // room also counts as a change and replaces the receiver.
            if (iZoneReceiver.Value.ZoneSender != zoneSender)
            {
                iZoneReceiver.Update(new RoomZoneReceiver(Group.Receiver != null, zoneSender));
            }
        }

        private void EvaluateStandby()
        {
            // Once the group confirms standby the pending flag is cleared, so a later wake goes
            // straight back to KOn. Example: SetStandby(true) while on gives KPendingStandby; the
            // group then reporting true gives KStandby.
            if (Group.Standby.Value)
            {
                iPendingStandby = false;
            }
            iStandby.Set(Group.Standby.Value ? EStandby.KStandby : (iPendingStandby ? EStandby.KPendingStandby : EStandby.KOn));
        }

        public void SetStandby(bool aValue)
        {
            // Pending only when going into standby from on; asking for false, or for true while
            // already in standby, clears it.
            iPendingStandby = aValue && !Group.Standby.Value;
            // The local state is updated before the request goes to the group, so the pending
            // state shows at once.
            EvaluateStandby();
            Group.SetStandby(aValue);
        }

        /// <summary>
        /// Makes the source of the type current, unless it already is.
        /// </summary>
        public void SelectSource(string aType)
        {
            // Only the first source of that type is used; when none is found nothing happens.
            var source = Group.Sources.Value.FirstOrDefault(s => s.Type == aType);
            if (source != null && (Source.Value == null || Source.Value.Index != source.Index))
            {
                source.Select();
            }
        }

        public void ListenTo(IStandardRoom aSender)
        {
            var sender = ((StandardRoom)aSender).Group.Sender.Value;
            // Needs the other room to have a sender and this one a receiver, otherwise nothing
            // happens. The receiver is pointed at the sender before the source is switched and
            // playback started.
            if (sender != null && Group.Receiver != null)
            {
                Group.Receiver.SetSender(sender.Uri);
                SelectSource("Receiver");
                Group.Receiver.Play();
            }
        }

        public void Play(string aUri, IMediaMetadata aMetadata)
        {
            // Without a radio service the call is ignored; otherwise the channel is set before the
            // Radio source is selected and started.
            if (Group.Radio != null)
            {
                Group.Radio.SetChannel(aUri, aMetadata);
                SelectSource("Radio");
                Group.Radio.Play();
            }
        }

        public void Join(Action aRemoved)
        {
            iJoined.Add(aRemoved);
        }

        public void Unjoin(Action aRemoved)
        {
            iJoined.Remove(aRemoved);
        }

        public IStandardRoomController CreateController()
        {
            return new StandardRoomController(this);
        }

        public IStandardRoomInfo CreateInfoController()
        {
            return new StandardRoomInfo(this);
        }

        public IStandardRoomTime CreateTimeController()
        {
            return new StandardRoomTime(this);
        }

        public IVolumeController CreateVolumeController()
        {
            return new VolumeController(this);
        }

        /// <summary>
        /// The room has gone: those joined are told, then it lets go of everything.
        /// </summary>
        public void Removed()
        {
            // Iterates a copy, so a callback that calls Unjoin does not disturb the loop.
            foreach (var removed in iJoined.ToArray())
            {
                removed();
            }
            iJoined.Clear();
            foreach (var binding in iBindings)
            {
                binding.Dispose();
            }
            iStandby.Dispose();
            iSatellites.Dispose();
            iListeners.Dispose();
            iHasListeners.Dispose();
            iZoneSender.Dispose();
            iZoneReceiver.Dispose();
        }

        /// <summary>
        /// Presents this room as a sender to other rooms; the volume controllers it makes act on
        /// the room together with all its listeners.
        /// </summary>
        private class RoomZoneSender : IZoneSender
        {
            private readonly StandardRoom iRoom;

            public RoomZoneSender(StandardRoom aRoom, bool aEnabled)
            {
                iRoom = aRoom;
                Enabled = aEnabled;
            }

            public bool Enabled { get; private set; }
            public IStandardRoom Room { get { return iRoom; } }
            public IWatchableOrdered<IStandardRoom> Listeners { get { return iRoom.Listeners; } }
            public IWatchable<bool> HasListeners { get { return iRoom.HasListeners; } }

            public IVolumeController CreateVolumeController()
            {
                return new ZoneVolumeController(iRoom);
            }
        }

        /// <summary>
        /// Fixed value saying whether the room can receive and which sender it currently follows,
        /// null when none.
        /// </summary>
        private class RoomZoneReceiver : IZoneReceiver
        {
            public RoomZoneReceiver(bool aEnabled, IZoneSender aZoneSender)
            {
                Enabled = aEnabled;
                ZoneSender = aZoneSender;
            }

            public bool Enabled { get; private set; }
            public IZoneSender ZoneSender { get; private set; }
        }
    }
}

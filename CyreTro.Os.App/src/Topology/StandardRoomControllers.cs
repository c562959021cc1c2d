/*
 * Builds the per-room views the UI binds to: transport control, now-playing info, track time, and
 * volume for one room or for a sending room with its listeners. Each controller wraps the room's
 * group services in watchables on the network thread. Where a service is absent it substitutes
 * fixed placeholder watchables, so the watchable properties never return null.
 * StandardRoomController rebinds whenever the room's source changes, and ZoneVolumeController
 * rebinds whenever the listener list changes. Each controller owns what it creates and must be
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The transport of whichever source is current: the queue, the radio or the receiver. Inputs
    /// have none.
    /// </summary>
    internal class StandardRoomController : IStandardRoomController
    {
        private readonly StandardRoom iRoom;
        private readonly WatchableFollower<bool> iHasSourceControl;
        private readonly WatchableFollower<string> iTransportState;
        private readonly WatchableFollower<bool> iCanPause;
        private readonly WatchableFollower<bool> iCanSkip;
        private readonly WatchableFollower<bool> iCanSeek;
        private readonly WatchableFollower<bool> iHasPlayMode;
        private readonly WatchableFollower<bool> iShuffle;
        private readonly WatchableFollower<bool> iRepeat;
        private readonly WatchableFollower<bool> iHasInfoNext;
        private readonly Watchable<IInfoMetadata> iInfoNext;
        private readonly List<IDisposable> iNextBindings;
        private readonly Binding<ITopologySource> iSourceBinding;
        /// <summary>
        /// Chosen by SourceChanged. iPlaylist is set only for a Playlist source, and then
        /// iTransport is that same object.
        /// </summary>
        private ITopologyTransport iTransport;
        private ITopologyPlaylist iPlaylist;

        public StandardRoomController(StandardRoom aRoom)
        {
            iRoom = aRoom;
            var thread = aRoom.Network;
            iHasSourceControl = new WatchableFollower<bool>(thread, "HasSourceControl", false);
            iTransportState = new WatchableFollower<string>(thread, "TransportState", "Stopped");
            iCanPause = new WatchableFollower<bool>(thread, "CanPause", false);
            iCanSkip = new WatchableFollower<bool>(thread, "CanSkip", false);
            iCanSeek = new WatchableFollower<bool>(thread, "CanSeek", false);
            iHasPlayMode = new WatchableFollower<bool>(thread, "HasPlayMode", false);
            iShuffle = new WatchableFollower<bool>(thread, "Shuffle", false);
            iRepeat = new WatchableFollower<bool>(thread, "Repeat", false);
            iHasInfoNext = new WatchableFollower<bool>(thread, "HasInfoNext", false);
            iInfoNext = new Watchable<IInfoMetadata>(thread, "InfoNext", new InfoMetadata(null));
            iNextBindings = new List<IDisposable>();
            // SourceChanged runs on each source change to pick the transport and reset every
            // follower.
            iSourceBinding = new Binding<ITopologySource>(aRoom.Source, SourceChanged);
        }

        private void SourceChanged(ITopologySource aSource)
        {
            var group = iRoom.Group;
            // Example: a Radio source gives iPlaylist null and iTransport the group's radio; any
            // type other than Playlist, Radio or Receiver gives both null, so HasSourceControl
            // becomes false.
            var type = (aSource == null) ? null : aSource.Type;
            iPlaylist = (type == "Playlist") ? group.Playlist : null;
            iTransport = iPlaylist ?? ((type == "Radio") ? group.Radio : (type == "Receiver") ? (ITopologyTransport)group.Receiver : null);
            var playlist = iPlaylist != null;
            iHasSourceControl.Set(iTransport != null);
            // With no transport the shown state is held at Stopped.
            iTransportState.Follow((iTransport == null) ? null : iTransport.TransportState, "Stopped");
            // These four are true only for the queue, although Play, Pause and Stop below still go
            // to whichever transport is current.
            iCanPause.Set(playlist);
            iCanSkip.Set(playlist);
            iCanSeek.Set(playlist);
            iHasPlayMode.Set(playlist);
            iShuffle.Follow(playlist ? iPlaylist.Shuffle : null, false);
            iRepeat.Follow(playlist ? iPlaylist.Repeat : null, false);
            // Next info is cleared and the old queue bindings dropped before new ones are made, so
            // switching away from the queue leaves no stale next track.
            iHasInfoNext.Set(false);
            foreach (var binding in iNextBindings)
            {
                binding.Dispose();
            }
            iNextBindings.Clear();
            if (playlist)
            {
                // A change to any of these four can change which track comes next, so each one
                // reruns EvaluateNext.
                iNextBindings.Add(new Binding<IList<ITopologyTrack>>(iPlaylist.Tracks, t => EvaluateNext()));
                iNextBindings.Add(new Binding<uint>(iPlaylist.Id, t => EvaluateNext()));
                iNextBindings.Add(new Binding<bool>(iPlaylist.Shuffle, t => EvaluateNext()));
                iNextBindings.Add(new Binding<bool>(iPlaylist.Repeat, t => EvaluateNext()));
            }
        }

        private void EvaluateNext()
        {
            var tracks = iPlaylist.Tracks.Value;
            // Position of the current id in the queue, or -1 when it is not there.
            var index = tracks.Select(t => t.Id).ToList().IndexOf(iPlaylist.Id.Value);
            // Next plays the following track, the first after the last with repeat on, and one the
            // player does not say with shuffle on.
            var next = (index < 0 || iPlaylist.Shuffle.Value) ? null : (index + 1 < tracks.Count) ? tracks[index + 1].Metadata : iPlaylist.Repeat.Value ? tracks[0].Metadata : null;
            // Example: ids [4, 9, 12], current 12, shuffle off. Index 2 is the last, so next is
            // track 4's metadata with repeat on and null with it off. The watchable is replaced
            // only when the metadata reference differs.
            if (iInfoNext.Value.Metadata != next)
            {
                iInfoNext.Update(new InfoMetadata(next));
            }
            // HasInfoNext is false whenever no next track can be named, including an empty or
            // shuffled queue.
            iHasInfoNext.Set(next != null);
        }

        public IWatchable<bool> HasSourceControl { get { return iHasSourceControl.Watchable; } }
        public IWatchable<string> TransportState { get { return iTransportState.Watchable; } }
        public IWatchable<bool> CanPause { get { return iCanPause.Watchable; } }
        public IWatchable<bool> CanSkip { get { return iCanSkip.Watchable; } }
        public IWatchable<bool> CanSeek { get { return iCanSeek.Watchable; } }
        public IWatchable<bool> HasPlayMode { get { return iHasPlayMode.Watchable; } }
        public IWatchable<bool> Shuffle { get { return iShuffle.Watchable; } }
        public IWatchable<bool> Repeat { get { return iRepeat.Watchable; } }
        public IWatchable<bool> HasInfoNext { get { return iHasInfoNext.Watchable; } }
        public IWatchable<IInfoMetadata> InfoNext { get { return iInfoNext; } }

        /// <summary>
        /// Ignored unless the current source is the queue.
        /// </summary>
        public void SetShuffle(bool aValue)
        {
            if (iPlaylist != null)
            {
                iPlaylist.SetShuffle(aValue);
            }
        }

        public void SetRepeat(bool aValue)
        {
            if (iPlaylist != null)
            {
                iPlaylist.SetRepeat(aValue);
            }
        }

        public void Play()
        {
            if (iTransport != null)
            {
                iTransport.Play();
            }
        }

        public void Pause()
        {
            if (iTransport != null)
            {
                iTransport.Pause();
            }
        }

        public void Stop()
        {
            if (iTransport != null)
            {
                iTransport.Stop();
            }
        }

        /// <summary>
        /// Previous, Next and Seek work only while the queue is the current source.
        /// </summary>
        public void Previous()
        {
            if (iPlaylist != null)
            {
                iPlaylist.Previous();
            }
        }

        public void Next()
        {
            if (iPlaylist != null)
            {
                iPlaylist.Next();
            }
        }

        public void Seek(uint aSeconds)
        {
            if (iPlaylist != null)
            {
                // The value is an absolute position in seconds from the start of the track.
                iPlaylist.SeekSecondAbsolute(aSeconds);
            }
        }

        public void Dispose()
        {
            iSourceBinding.Dispose();
            foreach (var binding in iNextBindings)
            {
                binding.Dispose();
            }
            // Disposes every follower and watchable this controller made; the group's own
            // watchables are left alone.
            foreach (var follower in new IDisposable[] { iHasSourceControl, iTransportState, iCanPause, iCanSkip, iCanSeek, iHasPlayMode, iShuffle, iRepeat, iHasInfoNext, iInfoNext })
            {
                follower.Dispose();
            }
        }
    }

    /// <summary>
    /// Wraps metadata, which may be null, for the next-track watchable.
    /// </summary>
    internal class InfoMetadata : IInfoMetadata
    {
        public InfoMetadata(IMediaMetadata aMetadata)
        {
            Metadata = aMetadata;
        }

        public IMediaMetadata Metadata { get; private set; }
    }

    /// <summary>
    /// The channel is the current source; the rest is the product's info, disabled when it has none.
    /// </summary>
    internal class StandardRoomInfo : IStandardRoomInfo
    {
        private readonly WatchableFollower<RoomChannel> iChannel;
        private readonly Binding<ITopologySource> iSourceBinding;
        private readonly ITopologyInfo iInfo;
        private readonly Watchable<RoomDetails> iDetails;
        private readonly Watchable<RoomMetadata> iMetadata;
        private readonly Watchable<RoomMetatext> iMetatext;

        public StandardRoomInfo(StandardRoom aRoom)
        {
            var thread = aRoom.Network;
            iChannel = new WatchableFollower<RoomChannel>(thread, "Channel", new RoomChannel(false, string.Empty, string.Empty));
            // No current source shows as a disabled channel with empty name and type.
            iSourceBinding = new Binding<ITopologySource>(aRoom.Source, s => iChannel.Set((s == null) ? new RoomChannel(false, string.Empty, string.Empty) : new RoomChannel(true, s.Name, s.Type)));
            // Read once at construction. If the group has no info service, the placeholder
            // watchables below, all marked disabled, are returned instead.
            iInfo = aRoom.Group.Info;
            iDetails = new Watchable<RoomDetails>(thread, "Details", new RoomDetails(false, 0, 0, 0, string.Empty, false));
            iMetadata = new Watchable<RoomMetadata>(thread, "Metadata", new RoomMetadata(false, null));
            iMetatext = new Watchable<RoomMetatext>(thread, "Metatext", new RoomMetatext(false, null));
        }

        public IWatchable<RoomChannel> Channel { get { return iChannel.Watchable; } }
        /// <summary>
        /// The group's own watchable is returned when present; Dispose here releases only the
        /// placeholders.
        /// </summary>
        public IWatchable<RoomDetails> Details { get { return (iInfo == null) ? iDetails : iInfo.Details; } }
        public IWatchable<RoomMetadata> Metadata { get { return (iInfo == null) ? iMetadata : iInfo.Metadata; } }
        public IWatchable<RoomMetatext> Metatext { get { return (iInfo == null) ? iMetatext : iInfo.Metatext; } }

        public void Dispose()
        {
            iSourceBinding.Dispose();
            iChannel.Dispose();
            iDetails.Dispose();
            iMetadata.Dispose();
            iMetatext.Dispose();
        }
    }

    /// <summary>
    /// Track position and length, or a fixed zero with HasTime false when the group has no time
    /// service.
    /// </summary>
    internal class StandardRoomTime : IStandardRoomTime
    {
        private readonly ITopologyTime iTime;
        private readonly Watchable<bool> iHasTime;
        private readonly Watchable<uint> iZero;

        public StandardRoomTime(StandardRoom aRoom)
        {
            iTime = aRoom.Group.Time;
            // HasTime is fixed at construction and never changes afterwards.
            iHasTime = new Watchable<bool>(aRoom.Network, "HasTime", iTime != null);
            iZero = new Watchable<uint>(aRoom.Network, "Seconds", 0);
        }

        public IWatchable<bool> HasTime { get { return iHasTime; } }
        /// <summary>
        /// Seconds and Duration share the same zero watchable when there is no time service.
        /// </summary>
        public IWatchable<uint> Seconds { get { return (iTime == null) ? iZero : iTime.Seconds; } }
        public IWatchable<uint> Duration { get { return (iTime == null) ? iZero : iTime.Duration; } }

        public void Dispose()
        {
            iHasTime.Dispose();
            iZero.Dispose();
        }
    }

    /// <summary>
    /// A room's own volume.
    /// </summary>
    internal class VolumeController : IVolumeController
    {
        private readonly StandardRoom iRoom;
        /// <summary>
        /// May be null; then the calls below do nothing and the reads return fixed zero and unmuted
        /// values.
        /// </summary>
        private readonly ITopologyVolume iVolume;
        private readonly Watchable<bool> iHasVolume;
        private readonly Watchable<uint> iZero;
        private readonly Watchable<bool> iFalse;

        public VolumeController(StandardRoom aRoom)
        {
            iRoom = aRoom;
            iVolume = aRoom.Group.Volume;
            iHasVolume = new Watchable<bool>(aRoom.Network, "HasVolume", iVolume != null);
            // Used for both Volume and VolumeLimit when there is no volume service.
            iZero = new Watchable<uint>(aRoom.Network, "Volume", 0);
            iFalse = new Watchable<bool>(aRoom.Network, "Mute", false);
        }

        public string Name { get { return iRoom.Name; } }
        public IWatchable<bool> HasVolume { get { return iHasVolume; } }
        public IWatchable<uint> Volume { get { return (iVolume == null) ? iZero : iVolume.Volume; } }
        public IWatchable<uint> VolumeLimit { get { return (iVolume == null) ? iZero : iVolume.VolumeLimit; } }
        public IWatchable<bool> Mute { get { return (iVolume == null) ? iFalse : iVolume.Mute; } }

        public void VolumeInc()
        {
            if (iVolume != null)
            {
                iVolume.VolumeInc();
            }
        }

        public void VolumeDec()
        {
            if (iVolume != null)
            {
                iVolume.VolumeDec();
            }
        }

        public void SetMute(bool aValue)
        {
            if (iVolume != null)
            {
                iVolume.SetMute(aValue);
            }
        }

        public void Dispose()
        {
            iHasVolume.Dispose();
            iZero.Dispose();
            iFalse.Dispose();
        }
    }

    /// <summary>
    /// The volume of a sending room and its listeners together: the mean volume, the highest
    /// limit, muted when all are. Changes go to each of them.
    /// </summary>
    internal class ZoneVolumeController : IVolumeController, IOrderedWatcher<IStandardRoom>
    {
        private readonly StandardRoom iRoom;
        private readonly WatchableFollower<bool> iHasVolume;
        private readonly WatchableFollower<uint> iVolume;
        private readonly WatchableFollower<uint> iVolumeLimit;
        private readonly WatchableFollower<bool> iMute;
        private readonly List<IDisposable> iBindings;
        /// <summary>
        /// Volume services of this room and its listeners, rebuilt by Rebind; rooms without one are
        /// left out.
        /// </summary>
        private ITopologyVolume[] iMembers;

        public ZoneVolumeController(StandardRoom aRoom)
        {
            iRoom = aRoom;
            var thread = aRoom.Network;
            iHasVolume = new WatchableFollower<bool>(thread, "HasVolume", false);
            iVolume = new WatchableFollower<uint>(thread, "Volume", 0);
            iVolumeLimit = new WatchableFollower<uint>(thread, "VolumeLimit", 0);
            iMute = new WatchableFollower<bool>(thread, "Mute", false);
            iBindings = new List<IDisposable>();
            iMembers = new ITopologyVolume[0];
            // Listener events arrive through the IOrderedWatcher methods below, and Initialised,
            // Add and Remove all rebind.
            aRoom.Listeners.AddWatcher(this);
        }

        private void Rebind()
        {
            // All old bindings are dropped first, since the member set may have changed
            // completely.
            foreach (var binding in iBindings)
            {
                binding.Dispose();
            }
            iBindings.Clear();
            // This room comes first, then its listeners in list order; the cast requires each
            // listener to be a StandardRoom.
            iMembers = new[] { iRoom }.Concat(iRoom.Listeners.Values.Cast<StandardRoom>()).Select(r => r.Group.Volume).Where(v => v != null).ToArray();
            foreach (var member in iMembers)
            {
                // Three bindings per member, each of which recomputes the whole aggregate.
                iBindings.Add(new Binding<uint>(member.Volume, v => Evaluate()));
                iBindings.Add(new Binding<uint>(member.VolumeLimit, v => Evaluate()));
                iBindings.Add(new Binding<bool>(member.Mute, v => Evaluate()));
            }
            // Evaluated once after binding, which also covers an empty member list where no
            // binding fires.
            Evaluate();
        }

        private void Evaluate()
        {
            var any = iMembers.Length > 0;
            iHasVolume.Set(any);
            // The mean uses Math.Round's default to-even rule: volumes 30 and 31 average 30.5 and
            // give 30, while 31 and 32 average 31.5 and give 32.
            iVolume.Set(any ? (uint)Math.Round(iMembers.Average(m => (double)m.Volume.Value)) : 0);
            // Highest limit among members; for example, limits 80 and 100 give 100.
            iVolumeLimit.Set(any ? iMembers.Max(m => m.VolumeLimit.Value) : 0);
            // Muted only when every member is; with no members it reads unmuted.
            iMute.Set(any && iMembers.All(m => m.Mute.Value));
        }

        public string Name { get { return iRoom.Name; } }
        public IWatchable<bool> HasVolume { get { return iHasVolume.Watchable; } }
        public IWatchable<uint> Volume { get { return iVolume.Watchable; } }
        public IWatchable<uint> VolumeLimit { get { return iVolumeLimit.Watchable; } }
        public IWatchable<bool> Mute { get { return iMute.Watchable; } }

        /// <summary>
        /// Each member is stepped separately, so their volumes are not brought together; the shown
        /// mean moves with them.
        /// </summary>
        public void VolumeInc()
        {
            foreach (var member in iMembers)
            {
                member.VolumeInc();
            }
        }

        public void VolumeDec()
        {
            foreach (var member in iMembers)
            {
                member.VolumeDec();
            }
        }

        public void SetMute(bool aValue)
        {
            foreach (var member in iMembers)
            {
                member.SetMute(aValue);
            }
        }

        public void OrderedOpen()
        {
        }

        public void OrderedInitialised()
        {
            Rebind();
        }

        public void OrderedClose()
        {
        }

        public void OrderedAdd(IStandardRoom aItem, uint aIndex)
        {
            Rebind();
        }

        /// <summary>
        /// Order does not affect the aggregate, so a move needs no rebind.
        /// </summary>
        public void OrderedMove(IStandardRoom aItem, uint aFrom, uint aTo)
        {
        }

        public void OrderedRemove(IStandardRoom aItem, uint aIndex)
        {
            Rebind();
        }

        public void Dispose()
        {
            // Unregistered first, so no list event can rebind while the bindings are being
            // released.
            iRoom.Listeners.RemoveWatcher(this);
            foreach (var binding in iBindings)
            {
                binding.Dispose();
            }
            iHasVolume.Dispose();
            iVolume.Dispose();
            iVolumeLimit.Dispose();
            iMute.Dispose();
        }
    }
}

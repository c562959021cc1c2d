/*
 * Wraps each device service of a product in watchables that live on the network's thread. Each
 * wrapper seeds its watchables from the service's current values, and a DeviceWatcher runs a
 * refresh action that copies fresh values in. Control methods go straight to the service. Metadata
 * passes between device form and IMediaMetadata through DeviceMetadata with the shared tag
 * manager. The transport-based services share TopologyTransport, whose refresh runs the subclass's
 * Refresh before the transport state. Every Dispose disposes the watcher before its watchables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    // A product's device services as watchables on the network's thread, with metadata as tags.

    internal class TopologyVolume : ITopologyVolume, IDisposable
    {
        private readonly IDeviceVolume iService;
        private readonly Watchable<uint> iVolume;
        private readonly Watchable<uint> iVolumeLimit;
        private readonly Watchable<bool> iMute;
        private readonly DeviceWatcher iWatcher;

        public TopologyVolume(IWatchableThread aThread, IDeviceVolume aService)
        {
            iService = aService;
            // Seeded from the service's values at construction; later values arrive through the
            // watcher's action.
            iVolume = new Watchable<uint>(aThread, "Volume", aService.Volume);
            iVolumeLimit = new Watchable<uint>(aThread, "VolumeLimit", aService.VolumeLimit);
            iMute = new Watchable<bool>(aThread, "Mute", aService.Mute);
            iWatcher = new DeviceWatcher(aThread, aService, () =>
            {
                DeviceWatcher.Set(iVolume, iService.Volume);
                DeviceWatcher.Set(iVolumeLimit, iService.VolumeLimit);
                DeviceWatcher.Set(iMute, iService.Mute);
            });
        }

        public IWatchable<uint> Volume { get { return iVolume; } }
        public IWatchable<uint> VolumeLimit { get { return iVolumeLimit; } }
        public IWatchable<bool> Mute { get { return iMute; } }
        public void VolumeInc() { iService.VolumeInc(); }
        public void VolumeDec() { iService.VolumeDec(); }
        public void SetMute(bool aValue) { iService.SetMute(aValue); }

        public void Dispose()
        {
            iWatcher.Dispose();
            iVolume.Dispose();
            iVolumeLimit.Dispose();
            iMute.Dispose();
        }
    }

    internal class TopologyInfo : ITopologyInfo, IDisposable
    {
        private readonly ITagManager iTagManager;
        private readonly IDeviceInfo iService;
        private readonly Watchable<RoomDetails> iDetails;
        private readonly Watchable<RoomMetadata> iMetadata;
        private readonly Watchable<RoomMetatext> iMetatext;
        private readonly DeviceWatcher iWatcher;

        public TopologyInfo(IWatchableThread aThread, ITagManager aTagManager, IDeviceInfo aService)
        {
            iTagManager = aTagManager;
            iService = aService;
            // Details starts disabled with zeroed fields and an empty codec name; the first
            // Refresh marks it enabled.
            iDetails = new Watchable<RoomDetails>(aThread, "Details", new RoomDetails(false, 0, 0, 0, string.Empty, false));
            iMetadata = new Watchable<RoomMetadata>(aThread, "Metadata", new RoomMetadata(false, null));
            iMetatext = new Watchable<RoomMetatext>(aThread, "Metatext", new RoomMetatext(false, null));
            iWatcher = new DeviceWatcher(aThread, aService, Refresh);
        }

        public IWatchable<RoomDetails> Details { get { return iDetails; } }
        public IWatchable<RoomMetadata> Metadata { get { return iMetadata; } }
        public IWatchable<RoomMetatext> Metatext { get { return iMetatext; } }

        private void Refresh()
        {
            var d = iDetails.Value;
            // Updates when the value is still disabled or any field differs, so a refresh that
            // brings the same values notifies no one.
            if (!d.Enabled || d.SampleRate != iService.SampleRate || d.BitDepth != iService.BitDepth || d.BitRate != iService.BitRate || d.CodecName != iService.CodecName || d.Lossless != iService.Lossless)
            {
                iDetails.Update(new RoomDetails(true, iService.SampleRate, iService.BitDepth, iService.BitRate, iService.CodecName, iService.Lossless));
            }
            // ToMetadata may give null; the RoomMetadata built from it is enabled only when it is
            // not null.
            var metadata = DeviceMetadata.ToMetadata(iTagManager, iService.Metadata);
            if (!Same(iMetadata.Value.Metadata, metadata))
            {
                iMetadata.Update(new RoomMetadata(metadata != null, metadata));
            }
            var metatext = DeviceMetadata.ToMetadata(iTagManager, iService.Metatext);
            if (!Same(iMetatext.Value.Metatext, metatext))
            {
                iMetatext.Update(new RoomMetatext(metatext != null, metatext));
            }
        }

        private static bool Same(IMediaMetadata aX, IMediaMetadata aY)
        {
            if (aX == null || aY == null)
            {
                // Two nulls count as the same; null and non-null differ.
                return aX == aY;
            }
            // Compared as ordered sequences of id=value strings, so the same pairs in a different
            // order count as a change: {1=a, 2=b} against {2=b, 1=a} differs.
            return aX.Select(p => p.Key.Id + "=" + p.Value.Value).SequenceEqual(aY.Select(p => p.Key.Id + "=" + p.Value.Value));
        }

        public void Dispose()
        {
            iWatcher.Dispose();
            iDetails.Dispose();
            iMetadata.Dispose();
            iMetatext.Dispose();
        }
    }

    internal class TopologyTime : ITopologyTime, IDisposable
    {
        private readonly Watchable<uint> iSeconds;
        private readonly Watchable<uint> iDuration;
        private readonly DeviceWatcher iWatcher;

        public TopologyTime(IWatchableThread aThread, IDeviceTime aService)
        {
            iSeconds = new Watchable<uint>(aThread, "Seconds", aService.Seconds);
            iDuration = new Watchable<uint>(aThread, "Duration", aService.Duration);
            iWatcher = new DeviceWatcher(aThread, aService, () =>
            {
                DeviceWatcher.Set(iSeconds, aService.Seconds);
                DeviceWatcher.Set(iDuration, aService.Duration);
            });
        }

        public IWatchable<uint> Seconds { get { return iSeconds; } }
        public IWatchable<uint> Duration { get { return iDuration; } }

        public void Dispose()
        {
            iWatcher.Dispose();
            iSeconds.Dispose();
            iDuration.Dispose();
        }
    }

    /// <summary>
    /// An immutable id and its converted metadata; SetTracks reuses these objects by id.
    /// </summary>
    internal class TopologyTrack : ITopologyTrack
    {
        public TopologyTrack(uint aId, IMediaMetadata aMetadata)
        {
            Id = aId;
            Metadata = aMetadata;
        }

        public uint Id { get; private set; }
        public IMediaMetadata Metadata { get; private set; }
    }

    /// <summary>
    /// The transport of a source service; subclasses refresh their own state after it.
    /// </summary>
    internal abstract class TopologyTransport : ITopologyTransport, IDisposable
    {
        private readonly IDeviceTransport iService;
        private readonly Watchable<string> iTransportState;
        private readonly DeviceWatcher iWatcher;

        protected TopologyTransport(IWatchableThread aThread, IDeviceTransport aService)
        {
            iService = aService;
            iTransportState = new Watchable<string>(aThread, "TransportState", aService.TransportState);
            // Refresh is virtual and may run before the subclass's fields are set, so each
            // override checks its own watchable for null first.
            iWatcher = new DeviceWatcher(aThread, aService, () =>
            {
                // Subclass state is refreshed before TransportState is set.
                Refresh();
                DeviceWatcher.Set(iTransportState, iService.TransportState);
            });
        }

        public IWatchable<string> TransportState { get { return iTransportState; } }
        public void Play() { iService.Play(); }
        public void Pause() { iService.Pause(); }
        public void Stop() { iService.Stop(); }

        protected abstract void Refresh();

        /// <summary>
        /// Converts the tracks, keeping those already converted; updates the watchable only when
        /// the list changed.
        /// </summary>
        protected static void SetTracks(ITagManager aTagManager, Watchable<IList<ITopologyTrack>> aWatchable, IList<DeviceTrack> aTracks)
        {
            // Previous tracks by id, so a track whose id stays keeps its object and its metadata
            // is not converted again; only new ids are converted.
            var previous = aWatchable.Value.ToDictionary(t => t.Id);
            // The list counts as unchanged only if the count matches and every position holds the
            // very same object as before.
            var same = aTracks.Count == aWatchable.Value.Count;
            var tracks = new List<ITopologyTrack>();
            foreach (var track in aTracks)
            {
                ITopologyTrack converted;
                if (!previous.TryGetValue(track.Id, out converted))
                {
                    converted = new TopologyTrack(track.Id, DeviceMetadata.ToMetadata(aTagManager, track.Metadata));
                }
                // Because && short-circuits, once same is false the old list is not read again,
                // and same starts false when the counts differ, so indexing never runs past the
                // old list. For example, old [1, 2] and new [2, 1] differ at position 0 and cause
                // an update.
                same = same && converted == aWatchable.Value[tracks.Count];
                tracks.Add(converted);
            }
            if (!same)
            {
                aWatchable.Update(tracks);
            }
        }

        public virtual void Dispose()
        {
            iWatcher.Dispose();
            iTransportState.Dispose();
        }
    }

    internal class TopologyPlaylist : TopologyTransport, ITopologyPlaylist
    {
        private readonly ITagManager iTagManager;
        private readonly IDevicePlaylist iService;
        private readonly Watchable<IList<ITopologyTrack>> iTracks;
        private readonly Watchable<uint> iId;
        private readonly Watchable<bool> iShuffle;
        private readonly Watchable<bool> iRepeat;

        public TopologyPlaylist(IWatchableThread aThread, ITagManager aTagManager, IDevicePlaylist aService)
            : base(aThread, aService)
        {
            iTagManager = aTagManager;
            iService = aService;
            // Starts empty, so the first SetTracks converts every track.
            iTracks = new Watchable<IList<ITopologyTrack>>(aThread, "Tracks", new ITopologyTrack[0]);
            iId = new Watchable<uint>(aThread, "Id", aService.Id);
            iShuffle = new Watchable<bool>(aThread, "Shuffle", aService.Shuffle);
            iRepeat = new Watchable<bool>(aThread, "Repeat", aService.Repeat);
            // Runs once all fields are set, after the base constructor's refresh was skipped by
            // the null check.
            Refresh();
        }

        public IWatchable<IList<ITopologyTrack>> Tracks { get { return iTracks; } }
        public IWatchable<uint> Id { get { return iId; } }
        public IWatchable<bool> Shuffle { get { return iShuffle; } }
        public IWatchable<bool> Repeat { get { return iRepeat; } }
        public string ProtocolInfo { get { return iService.ProtocolInfo; } }
        public void Next() { iService.Next(); }
        public void Previous() { iService.Previous(); }
        public void SeekSecondAbsolute(uint aSeconds) { iService.SeekSecondAbsolute(aSeconds); }
        public void SeekId(uint aId) { iService.SeekId(aId); }
        public void DeleteId(uint aId) { iService.DeleteId(aId); }
        public void DeleteAll() { iService.DeleteAll(); }
        public void MoveId(uint aId, uint aAfterId) { iService.MoveId(aId, aAfterId); }
        public void SetShuffle(bool aValue) { iService.SetShuffle(aValue); }
        public void SetRepeat(bool aValue) { iService.SetRepeat(aValue); }

        public Task<uint> Insert(uint aAfterId, string aUri, IMediaMetadata aMetadata)
        {
            var metadata = DeviceMetadata.FromMetadata(iTagManager, aMetadata);
            // The URI is passed on its own and is also written into the metadata under kUri.
            metadata[DeviceMetadata.kUri] = aUri;
            return iService.Insert(aAfterId, aUri, metadata);
        }

        protected override void Refresh()
        {
            // The base constructor refreshes before this one has run; this one refreshes at its end.
            if (iTracks != null)
            {
                SetTracks(iTagManager, iTracks, iService.Tracks);
                DeviceWatcher.Set(iId, iService.Id);
                DeviceWatcher.Set(iShuffle, iService.Shuffle);
                DeviceWatcher.Set(iRepeat, iService.Repeat);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            iTracks.Dispose();
            iId.Dispose();
            iShuffle.Dispose();
            iRepeat.Dispose();
        }
    }

    internal class TopologyRadio : TopologyTransport, ITopologyRadio
    {
        private readonly ITagManager iTagManager;
        private readonly IDeviceRadio iService;
        private readonly Watchable<IList<ITopologyTrack>> iPresets;
        private readonly Watchable<uint> iId;

        public TopologyRadio(IWatchableThread aThread, ITagManager aTagManager, IDeviceRadio aService)
            : base(aThread, aService)
        {
            iTagManager = aTagManager;
            iService = aService;
            // Starts empty, so the first SetTracks converts every preset.
            iPresets = new Watchable<IList<ITopologyTrack>>(aThread, "Presets", new ITopologyTrack[0]);
            iId = new Watchable<uint>(aThread, "Id", aService.Id);
            Refresh();
        }

        public IWatchable<IList<ITopologyTrack>> Presets { get { return iPresets; } }
        public IWatchable<uint> Id { get { return iId; } }
        public void SetId(uint aId, string aUri) { iService.SetId(aId, aUri); }

        public void SetChannel(string aUri, IMediaMetadata aMetadata)
        {
            var metadata = DeviceMetadata.FromMetadata(iTagManager, aMetadata);
            // The URI is also written into the metadata under kUri before both go to the service.
            metadata[DeviceMetadata.kUri] = aUri;
            iService.SetChannel(aUri, metadata);
        }

        protected override void Refresh()
        {
            if (iPresets != null)
            {
                SetTracks(iTagManager, iPresets, iService.Presets);
                DeviceWatcher.Set(iId, iService.Id);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            iPresets.Dispose();
            iId.Dispose();
        }
    }

    internal class TopologyReceiver : TopologyTransport, ITopologyReceiver
    {
        private readonly IDeviceReceiver iService;
        private readonly Watchable<string> iUri;

        public TopologyReceiver(IWatchableThread aThread, IDeviceReceiver aService)
            : base(aThread, aService)
        {
            iService = aService;
            // Seeded directly from the service; unlike the other subclasses, no Refresh call ends
            // this constructor.
            iUri = new Watchable<string>(aThread, "Uri", aService.Uri);
        }

        public IWatchable<string> Uri { get { return iUri; } }
        public void SetSender(string aUri) { iService.SetSender(aUri); }

        protected override void Refresh()
        {
            // Null until this constructor has set it.
            if (iUri != null)
            {
                DeviceWatcher.Set(iUri, iService.Uri);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            iUri.Dispose();
        }
    }

    internal class TopologySender : ITopologySender
    {
        /// <summary>
        /// A snapshot: Room and Uri are read once here and never refreshed.
        /// </summary>
        public TopologySender(IInjectorDevice aDevice, IDeviceSender aService)
        {
            Device = aDevice;
            Room = aService.Room;
            Uri = aService.Uri;
        }

        public IInjectorDevice Device { get; private set; }
        public string Room { get; private set; }
        public string Uri { get; private set; }
    }

    internal class TopologyCredentials : ITopologyCredentials, IDisposable
    {
        private readonly IDeviceCredentials iService;
        private readonly Dictionary<string, Watchable<ICredentials>> iCredentials;
        private readonly DeviceWatcher iWatcher;

        public TopologyCredentials(IWatchableThread aThread, IDeviceCredentials aService)
        {
            iService = aService;
            // One watchable per id the service lists at construction, each named by its id; ids
            // that appear later are not tracked.
            iCredentials = aService.Ids.ToDictionary(id => id, id => new Watchable<ICredentials>(aThread, id, Convert(aService.Get(id))));
            iWatcher = new DeviceWatcher(aThread, aService, () =>
            {
                foreach (var pair in iCredentials)
                {
                    var value = Convert(iService.Get(pair.Key));
                    var current = pair.Value.Value;
                    // Each Convert builds a new object, so fields are compared by value, and only
                    // a real difference updates the watchable.
                    if (value.Username != current.Username || value.Password != current.Password || value.Enabled != current.Enabled || value.Status != current.Status || value.Data != current.Data)
                    {
                        pair.Value.Update(value);
                    }
                }
            });
        }

        private static ICredentials Convert(DeviceCredentials aCredentials)
        {
            return new StandardCredentials(true, aCredentials.Username, aCredentials.Password, aCredentials.Enabled, aCredentials.Status, aCredentials.Data);
        }

        public IWatchable<ICredentials> Credentials(string aId)
        {
            Watchable<ICredentials> credentials;
            // An unknown id leaves credentials null, and null is returned.
            iCredentials.TryGetValue(aId, out credentials);
            return credentials;
        }

        public void Set(string aId, string aUsername, string aPassword) { iService.Set(aId, aUsername, aPassword); }
        public void SetEnabled(string aId, bool aValue) { iService.SetEnabled(aId, aValue); }
        public void Clear(string aId) { iService.Clear(aId); }
        public Task<string> Login(string aId) { return iService.Login(aId); }
        public Task<string> ReLogin(string aId) { return iService.ReLogin(aId); }

        public void Dispose()
        {
            iWatcher.Dispose();
            foreach (var credentials in iCredentials.Values)
            {
                credentials.Dispose();
            }
        }
    }
}

/*
 * Turns a room's sources into lists of presets for the UI: the queue, radio presets, external
 * inputs and discs. Each watcher binds to the room's group when built and rebuilds an immutable
 * SnapshotList of StandardPreset objects whenever the underlying list changes, publishing it
 * through a watchable. Enabled follows whether a matching source exists or is visible. Playing a
 * preset selects the right source on the room and tells the service what to play. All bindings and
 * watchables belong to the watcher and are released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ohLog;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The room's queue: enabled while the room shows a Playlist source, with the queue as
    /// presets, the current entry and the play mode.
    /// </summary>
    public class StandardRoomWatcherMusic : IDisposable
    {
        private readonly StandardRoom iRoom;
        private readonly ITopologyPlaylist iPlaylist;
        private readonly WatchableFollower<bool> iEnabled;
        private readonly Watchable<IWatchableSnapshot<IMediaPreset>> iSnapshot;
        private readonly WatchableFollower<int> iInfoCurrentIndex;
        private readonly WatchableFollower<bool> iShuffle;
        private readonly WatchableFollower<bool> iRepeat;
        private readonly List<IDisposable> iBindings;

        public StandardRoomWatcherMusic(IStandardRoom aRoom, ILog aLog)
        {
            iRoom = (StandardRoom)aRoom;
            // Null when the group has no queue service; the watcher then stays disabled with an
            // empty list and a current index of -1.
            iPlaylist = iRoom.Group.Playlist;
            var thread = aRoom.Network;
            iEnabled = new WatchableFollower<bool>(thread, "Music", false);
            iSnapshot = new Watchable<IWatchableSnapshot<IMediaPreset>>(thread, "Music", new SnapshotList<IMediaPreset>(thread, new IMediaPreset[0]));
            iInfoCurrentIndex = new WatchableFollower<int>(thread, "InfoCurrentIndex", -1);
            iShuffle = new WatchableFollower<bool>(thread, "Shuffle", false);
            iRepeat = new WatchableFollower<bool>(thread, "Repeat", false);
            iBindings = new List<IDisposable>();
            if (iPlaylist != null)
            {
                iShuffle.Follow(iPlaylist.Shuffle, false);
                iRepeat.Follow(iPlaylist.Repeat, false);
                // Enabled needs a visible Playlist source, not just the queue service.
                iBindings.Add(new Binding<IEnumerable<ITopologySource>>(iRoom.Group.Sources, s => iEnabled.Set(s.Any(x => x.Visible && x.Type == "Playlist"))));
                iBindings.Add(new Binding<IList<ITopologyTrack>>(iPlaylist.Tracks, TracksChanged));
                // A new current id changes only the index, not the presets.
                iBindings.Add(new Binding<uint>(iPlaylist.Id, i => EvaluateIndex()));
            }
        }

        private void TracksChanged(IList<ITopologyTrack> aTracks)
        {
            var thread = iRoom.Network;
            // Presets are numbered from 1. Each is selected when the queue's current id equals its
            // track id, and playing it switches to the Playlist source before seeking to that id.
            var presets = aTracks.Select((t, i) => (IMediaPreset)new StandardPreset<uint>(thread, (uint)i + 1, t.Metadata, iPlaylist.Id, id => id == t.Id, iPlaylist.TransportState, () =>
            {
                iRoom.SelectSource("Playlist");
                iPlaylist.SeekId(t.Id);
            }, new PlaylistIdentifier(t.Id))).ToArray();
            // The whole list is replaced on any change to the tracks, then the index is recomputed
            // against the new list.
            iSnapshot.Update(new SnapshotList<IMediaPreset>(thread, presets));
            EvaluateIndex();
        }

        private void EvaluateIndex()
        {
            // -1 when the current id is not in the list, otherwise zero-based, unlike the presets'
            // 1-based Index. Example: ids [4, 9, 12] with current 9 gives 1.
            iInfoCurrentIndex.Set(iPlaylist.Tracks.Value.Select(t => t.Id).ToList().IndexOf(iPlaylist.Id.Value));
        }

        internal StandardRoom Room { get { return iRoom; } }
        internal ITopologyPlaylist Playlist { get { return iPlaylist; } }
        public IWatchable<bool> Enabled { get { return iEnabled.Watchable; } }
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get { return iSnapshot; } }

        /// <summary>
        /// The same queue, for the views that edit it.
        /// </summary>
        public IWatchable<IWatchableSnapshot<IMediaPreset>> SnapshotWriter { get { return iSnapshot; } }
        public IWatchable<int> InfoCurrentIndex { get { return iInfoCurrentIndex.Watchable; } }
        public IWatchable<bool> Shuffle { get { return iShuffle.Watchable; } }
        public IWatchable<bool> Repeat { get { return iRepeat.Watchable; } }

        /// <summary>
        /// The codecs the room plays, as protocol info.
        /// </summary>
        public string ProtocolInfo
        {
            get { return (iPlaylist == null) ? string.Empty : iPlaylist.ProtocolInfo; }
        }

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

        /// <summary>
        /// Calls back, later on the network's thread, with the room's account for the service.
        /// </summary>
        public void Create(string aServiceId, Action<ICredentialsSubscription> aCallback)
        {
            // The credentials are wrapped only when the scheduled action runs, so the callback
            // never runs inside the caller's stack.
            iRoom.Network.Schedule(() => aCallback(new CredentialsSubscription(iRoom.Network, iRoom.Group.Credentials, aServiceId)));
        }

        public void Dispose()
        {
            foreach (var binding in iBindings)
            {
                binding.Dispose();
            }
            iEnabled.Dispose();
            iSnapshot.Dispose();
            iInfoCurrentIndex.Dispose();
            iShuffle.Dispose();
            iRepeat.Dispose();
        }
    }

    /// <summary>
    /// The room's radio presets; playing one selects the Radio source.
    /// </summary>
    public class StandardRoomWatcherRadio : IDisposable
    {
        private readonly WatchableFollower<bool> iEnabled;
        private readonly Watchable<IWatchableSnapshot<IMediaPreset>> iSnapshot;
        private readonly List<IDisposable> iBindings;

        public StandardRoomWatcherRadio(IStandardRoom aRoom, ILog aLog)
        {
            var room = (StandardRoom)aRoom;
            var radio = room.Group.Radio;
            var thread = aRoom.Network;
            iEnabled = new WatchableFollower<bool>(thread, "Radio", false);
            iSnapshot = new Watchable<IWatchableSnapshot<IMediaPreset>>(thread, "Radio", new SnapshotList<IMediaPreset>(thread, new IMediaPreset[0]));
            iBindings = new List<IDisposable>();
            if (radio != null)
            {
                iBindings.Add(new Binding<IEnumerable<ITopologySource>>(room.Group.Sources, s => iEnabled.Set(s.Any(x => x.Visible && x.Type == "Radio"))));
                iBindings.Add(new Binding<IList<ITopologyTrack>>(radio.Presets, presets =>
                {
                    // Radio presets are numbered from 0 and carry no identifier; each is selected
                    // when the radio's current id equals its preset id.
                    iSnapshot.Update(new SnapshotList<IMediaPreset>(thread, presets.Select((p, i) => (IMediaPreset)new StandardPreset<uint>(thread, (uint)i, p.Metadata, radio.Id, id => id == p.Id, radio.TransportState, () =>
                    {
                        // The Uri is read from the preset's metadata and sent as an empty string
                        // when missing. The id and Uri are set before the Radio source is selected
                        // and play starts.
                        var uri = p.Metadata[room.Network.TagManager.Audio.Uri];
                        radio.SetId(p.Id, (uri == null) ? string.Empty : uri.Value);
                        room.SelectSource("Radio");
                        radio.Play();
                    }, null)).ToArray()));
                }));
            }
        }

        public IWatchable<bool> Enabled { get { return iEnabled.Watchable; } }
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get { return iSnapshot; } }

        public void Dispose()
        {
            foreach (var binding in iBindings)
            {
                binding.Dispose();
            }
            iEnabled.Dispose();
            iSnapshot.Dispose();
        }
    }

    /// <summary>
    /// Sources of the kinds aIsOfKind picks, as presets that select them. Configured are those the
    /// room shows, Unconfigured those it hides.
    /// </summary>
    public class StandardRoomWatcherExternal : IDisposable
    {
        private readonly WatchableFollower<bool> iEnabled;
        private readonly Watchable<IWatchableSnapshot<IMediaPreset>> iConfigured;
        private readonly Watchable<IWatchableSnapshot<IMediaPreset>> iUnconfigured;
        private readonly Binding<IEnumerable<ITopologySource>> iBinding;

        /// <summary>
        /// Only subclasses supply the filter on source type.
        /// </summary>
        protected StandardRoomWatcherExternal(IStandardRoom aRoom, ILog aLog, Func<string, bool> aIsOfKind)
        {
            var room = (StandardRoom)aRoom;
            var thread = aRoom.Network;
            iEnabled = new WatchableFollower<bool>(thread, "External", false);
            // Both lists stay null until the binding first delivers sources.
            iConfigured = new Watchable<IWatchableSnapshot<IMediaPreset>>(thread, "Configured", null);
            iUnconfigured = new Watchable<IWatchableSnapshot<IMediaPreset>>(thread, "Unconfigured", null);
            iBinding = new Binding<IEnumerable<ITopologySource>>(room.Group.Sources, sources =>
            {
                // Sources of the kind are split by visibility into the two lists, and Enabled
                // counts hidden ones too.
                var inputs = sources.Where(s => aIsOfKind(s.Type)).ToArray();
                iEnabled.Set(inputs.Length > 0);
                iConfigured.Update(SourcePresets(room, inputs.Where(s => s.Visible)));
                iUnconfigured.Update(SourcePresets(room, inputs.Where(s => !s.Visible)));
            });
        }

        internal static IWatchableSnapshot<IMediaPreset> SourcePresets(StandardRoom aRoom, IEnumerable<ITopologySource> aSources)
        {
            var thread = aRoom.Network;
            // Each preset's only metadata is the source name as title. It is selected when the
            // room's current source has the same Index, and playing it calls that source's Select.
            // No transport is passed, so a selected source always reads as playing.
            return new SnapshotList<IMediaPreset>(thread, aSources.Select((s, i) =>
            {
                var metadata = new MediaMetadata();
                metadata.Add(thread.TagManager.Audio.Title, s.Name);
                return (IMediaPreset)new StandardPreset<ITopologySource>(thread, (uint)i, metadata, aRoom.Source, c => c != null && c.Index == s.Index, null, s.Select, null);
            }).ToArray());
        }

        public IWatchable<bool> Enabled { get { return iEnabled.Watchable; } }
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Configured { get { return iConfigured; } }
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Unconfigured { get { return iUnconfigured; } }

        public void Dispose()
        {
            iBinding.Dispose();
            iEnabled.Dispose();
            iConfigured.Dispose();
            iUnconfigured.Dispose();
        }
    }

    /// <summary>
    /// Every source but the queue, the radio and the receiver counts as external.
    /// </summary>
    public class StandardRoomWatcherExternalWithDiscNetAuxAndUpnpAv : StandardRoomWatcherExternal
    {
        public StandardRoomWatcherExternalWithDiscNetAuxAndUpnpAv(IStandardRoom aRoom, ILog aLog)
            : base(aRoom, aLog, t => t != "Playlist" && t != "Radio" && t != "Receiver")
        {
        }
    }

    /// <summary>
    /// The room's disc sources, as presets that select them.
    /// </summary>
    public class StandardRoomWatcherDisc : IDisposable
    {
        private readonly WatchableFollower<bool> iEnabled;
        private readonly Watchable<IWatchableSnapshot<IMediaPreset>> iSnapshot;
        private readonly Binding<IEnumerable<ITopologySource>> iBinding;

        public StandardRoomWatcherDisc(IStandardRoom aRoom, ILog aLog)
        {
            var room = (StandardRoom)aRoom;
            iEnabled = new WatchableFollower<bool>(aRoom.Network, "Disc", false);
            iSnapshot = new Watchable<IWatchableSnapshot<IMediaPreset>>(aRoom.Network, "Disc", null);
            iBinding = new Binding<IEnumerable<ITopologySource>>(room.Group.Sources, sources =>
            {
                var discs = sources.Where(s => s.Type == "Disc").ToArray();
                // Enabled needs a visible disc, while the list holds hidden discs as well.
                iEnabled.Set(discs.Any(s => s.Visible));
                iSnapshot.Update(StandardRoomWatcherExternal.SourcePresets(room, discs));
            });
        }

        public IWatchable<bool> Enabled { get { return iEnabled.Watchable; } }
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get { return iSnapshot; } }

        public void Dispose()
        {
            iBinding.Dispose();
            iEnabled.Dispose();
            iSnapshot.Dispose();
        }
    }

    /// <summary>
    /// Held by a room's controller alongside the other watchers; the app reads nothing from it.
    /// </summary>
    public class StandardRoomWatcherSenders : IDisposable
    {
        public StandardRoomWatcherSenders(IStandardHouse aHouse, IStandardRoom aRoom, ILog aLog)
        {
        }

        public void Dispose()
        {
        }
    }
}

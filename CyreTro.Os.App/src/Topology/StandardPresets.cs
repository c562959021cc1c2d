/*
 * Wraps each playable item (a queue entry, a radio preset or a source) as an IMediaPreset whose
 * Play runs a supplied action and whose state is worked out by watching the room's current entry.
 * StandardPreset holds the watchables and callbacks it is given. Each CreateState call builds a
 * fresh PresetState, which binds to those watchables and recomputes Selected, Playing and
 * Buffering on every change. SnapshotList serves a fixed array of presets as a snapshot whose
 * reads are answered later on the watchable thread. PlaylistIdentifier carries a queue entry's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A queue entry, radio preset, input or disc: Play does what aPlay says, and its state
    /// compares the room's current entry with aIsThis.
    /// </summary>
    internal class StandardPreset<T> : IMediaPreset
    {
        /// <summary>
        /// Thread on which every state made by this preset creates and publishes its watchables.
        /// </summary>
        private readonly IWatchableThread iThread;
        /// <summary>
        /// The room's current entry, such as a queue id or the current source; iIsThis decides
        /// whether a given current value means this preset, so one type serves ids and sources
        /// alike.
        /// </summary>
        private readonly IWatchable<T> iCurrent;
        private readonly Func<T, bool> iIsThis;
        /// <summary>
        /// May be null, as it is for source presets; Evaluate then treats being selected as
        /// playing.
        /// </summary>
        private readonly IWatchable<string> iTransportState;
        private readonly Action iPlay;
        /// <summary>
        /// Returned as is by CreateIdentifier, so it is shared by every caller; radio and source
        /// presets pass null.
        /// </summary>
        private readonly IMediaPresetIdentifier iIdentifier;

        public StandardPreset(IWatchableThread aThread, uint aIndex, IMediaMetadata aMetadata, IWatchable<T> aCurrent, Func<T, bool> aIsThis, IWatchable<string> aTransportState, Action aPlay, IMediaPresetIdentifier aIdentifier)
        {
            iThread = aThread;
            // Position given by the creator: queue entries here start at 1, while radio presets
            // and sources start at 0.
            Index = aIndex;
            Metadata = aMetadata;
            iCurrent = aCurrent;
            iIsThis = aIsThis;
            iTransportState = aTransportState;
            iPlay = aPlay;
            iIdentifier = aIdentifier;
        }

        public uint Index { get; private set; }
        public IMediaMetadata Metadata { get; private set; }

        public void Play()
        {
            iPlay();
        }

        /// <summary>
        /// Each call gives a new state with its own bindings, so the caller owns it and must
        /// Dispose it to stop following the room.
        /// </summary>
        public IMediaPresetState CreateState()
        {
            return new PresetState(this);
        }

        public IMediaPresetIdentifier CreateIdentifier()
        {
            return iIdentifier;
        }

        /// <summary>
        /// Selected while the preset is the room's current entry; Playing and Buffering while it
        /// is selected and the transport says so. Without a transport, selected means playing.
        /// </summary>
        private class PresetState : IMediaPresetState
        {
            private readonly StandardPreset<T> iPreset;
            private readonly WatchableFollower<bool> iPlaying;
            private readonly WatchableFollower<bool> iBuffering;
            private readonly WatchableFollower<bool> iSelected;
            private readonly Binding<T> iCurrentBinding;
            private readonly Binding<string> iTransportBinding;

            public PresetState(StandardPreset<T> aPreset)
            {
                iPreset = aPreset;
                iPlaying = new WatchableFollower<bool>(aPreset.iThread, "Playing", false);
                iBuffering = new WatchableFollower<bool>(aPreset.iThread, "Buffering", false);
                iSelected = new WatchableFollower<bool>(aPreset.iThread, "Selected", false);
                // Either binding calls Evaluate, which reads both watchables afresh, so the order
                // in which the current entry and the transport change does not matter.
                iCurrentBinding = new Binding<T>(aPreset.iCurrent, v => Evaluate());
                if (aPreset.iTransportState != null)
                {
                    iTransportBinding = new Binding<string>(aPreset.iTransportState, v => Evaluate());
                }
            }

            private void Evaluate()
            {
                bool selected = iPreset.iIsThis(iPreset.iCurrent.Value);
                // Transport strings are compared exactly. Any state other than Playing or
                // Buffering, such as Paused or Stopped, leaves both flags false while Selected can
                // still be true. Example: current id 7, this preset's id 7, transport Buffering
                // gives Selected true, Playing false and Buffering true.
                string state = (iPreset.iTransportState == null) ? "Playing" : iPreset.iTransportState.Value;
                iSelected.Set(selected);
                iPlaying.Set(selected && state == "Playing");
                iBuffering.Set(selected && state == "Buffering");
            }

            public IWatchable<bool> Playing { get { return iPlaying.Watchable; } }
            public IWatchable<bool> Buffering { get { return iBuffering.Watchable; } }
            public IWatchable<bool> Selected { get { return iSelected.Watchable; } }

            public void Dispose()
            {
                // Bindings are released before the followers they set, so later changes in the
                // room no longer reach followers that are being disposed.
                iCurrentBinding.Dispose();
                if (iTransportBinding != null)
                {
                    iTransportBinding.Dispose();
                }
                iPlaying.Dispose();
                iBuffering.Dispose();
                iSelected.Dispose();
            }
        }
    }

    /// <summary>
    /// Names a queue entry by its id.
    /// </summary>
    internal class PlaylistIdentifier : IMediaPresetIdentifier
    {
        public PlaylistIdentifier(uint aId)
        {
            Id = aId;
        }

        public uint Id { get; private set; }
    }

    /// <summary>
    /// A fixed list as a snapshot; reads call back later on the watchable thread.
    /// </summary>
    internal class SnapshotList<T> : IWatchableSnapshot<T>
    {
        private readonly IWatchableThread iThread;
        private readonly IList<T> iItems;

        public SnapshotList(IWatchableThread aThread, IList<T> aItems)
        {
            iThread = aThread;
            iItems = aItems;
        }

        public uint Total
        {
            get { return (uint)iItems.Count; }
        }

        public IEnumerable<uint> Alpha
        {
            get { return null; }
        }

        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<T>> aCallback)
        {
            // The slice is copied at call time, not when the callback runs. Skip and Take clamp,
            // so a range past the end yields fewer items or none instead of failing. Example: 5
            // items, aIndex 3, aCount 10 gives items 3 and 4.
            var data = iItems.Skip((int)aIndex).Take((int)aCount).ToArray();
            // The callback is deferred to the thread and skipped if cancellation was requested by
            // then, so a cancelled read never calls back.
            iThread.Schedule(() =>
            {
                if (!aCancellationToken.IsCancellationRequested)
                {
                    aCallback(new Fragment(aIndex, data));
                }
            });
        }

        private class Fragment : IWatchableFragment<T>
        {
            public Fragment(uint aIndex, IEnumerable<T> aData)
            {
                Index = aIndex;
                Data = aData;
            }

            public uint Index { get; private set; }
            public IEnumerable<T> Data { get; private set; }
        }
    }
}

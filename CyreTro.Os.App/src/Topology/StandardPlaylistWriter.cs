/*
 * Play, PlayNext and PlayLater share one Insert path that differs only in where insertion starts
 * and whether playback jumps to the result. Insert first collects the tracks with a TrackCollector
 * on the network thread, then inserts them as a chain in which each insert waits for the one
 * before and goes after the id it returned. Delete, DeleteAll and Reorder act on the queue
 * directly by preset id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Writes to the queue of the music watcher's room. Containers are browsed on their endpoint
    /// until only tracks are left; the tracks the filter passes are inserted one after another.
    /// </summary>
    public class StandardPlaylistWriter : IStandardPlaylistWriter
    {
        private readonly ITopologyNetwork iNetwork;
        private readonly ITagManager iTagManager;
        private readonly StandardRoomWatcherMusic iMusic;
        private bool iDisposed;

        public StandardPlaylistWriter(ITopologyNetwork aNetwork, ITagManager aTagManager, StandardRoomWatcherMusic aMusic)
        {
            iNetwork = aNetwork;
            iTagManager = aTagManager;
            iMusic = aMusic;
        }

        public IWatchable<bool> InsertAvailable
        {
            get { return iMusic.Enabled; }
        }

        public void Play(IProxyMediaEndpoint aEndpoint, IEnumerable<IMediaDatum> aData, Func<IMediaDatum, bool> aFilter, Action<int> aInsertedCount, Action<string> aError)
        {
            // Inserts after the queue's current Id and then plays the first new track.
            Insert(aEndpoint, aData, aFilter, () => iMusic.Playlist.Id.Value, true, aInsertedCount, aError);
        }

        public void PlayNext(IProxyMediaEndpoint aEndpoint, IEnumerable<IMediaDatum> aData, Func<IMediaDatum, bool> aFilter, Action<int> aInsertedCount, Action<string> aError)
        {
            Insert(aEndpoint, aData, aFilter, () => iMusic.Playlist.Id.Value, false, aInsertedCount, aError);
        }

        public void PlayLater(IProxyMediaEndpoint aEndpoint, IEnumerable<IMediaDatum> aData, Func<IMediaDatum, bool> aFilter, Action<int> aInsertedCount, Action<string> aError)
        {
            // After the last queued track; an empty queue gives LastOrDefault's 0, the same value
            // Reorder uses when no anchor is given.
            Insert(aEndpoint, aData, aFilter, () => iMusic.Playlist.Tracks.Value.Select(t => t.Id).LastOrDefault(), false, aInsertedCount, aError);
        }

        public void Delete(IEnumerable<IMediaPresetIdentifier> aPresets)
        {
            // Each identifier is cast to PlaylistIdentifier, so any other kind throws
            // InvalidCastException.
            foreach (PlaylistIdentifier preset in aPresets)
            {
                iMusic.Playlist.DeleteId(preset.Id);
            }
        }

        public void DeleteAll()
        {
            iMusic.Playlist.DeleteAll();
        }

        public void Reorder(IMediaPresetIdentifier aAfterOrNull, IEnumerable<Tuple<IMediaPresetIdentifier, IMediaMetadata>> aPresets)
        {
            // Each preset moves after the one moved before it, so [A, B] after X ends as X, A, B;
            // a null anchor starts from 0.
            uint after = (aAfterOrNull == null) ? 0 : ((PlaylistIdentifier)aAfterOrNull).Id;
            foreach (var preset in aPresets)
            {
                var id = ((PlaylistIdentifier)preset.Item1).Id;
                iMusic.Playlist.MoveId(id, after);
                after = id;
            }
        }

        /// <summary>
        /// aAfter is read once the tracks are known; with aPlay the first inserted track plays.
        /// </summary>
        private void Insert(IProxyMediaEndpoint aEndpoint, IEnumerable<IMediaDatum> aData, Func<IMediaDatum, bool> aFilter, Func<uint> aAfter, bool aPlay, Action<int> aInsertedCount, Action<string> aError)
        {
            Collect(aEndpoint, aData, aFilter, tracks =>
            {
                if (iDisposed)
                {
                    return;
                }
                var playlist = iMusic.Playlist;
                // Read only now, so the anchor reflects the queue when the tracks are ready, not
                // when the request was made.
                var after = aAfter();
                var inserted = new List<uint>();
                Action next = null;
                next = () =>
                {
                    if (inserted.Count == tracks.Count)
                    {
                        // With nothing inserted there is no source change or seek, and 0 is still
                        // reported.
                        if (aPlay && inserted.Count > 0)
                        {
                            iMusic.Room.SelectSource("Playlist");
                            playlist.SeekId(inserted[0]);
                        }
                        aInsertedCount(inserted.Count);
                        return;
                    }
                    var track = tracks[inserted.Count];
                    // The continuation is scheduled back on the network thread, where after and
                    // inserted are changed; each insert goes after the id the previous one
                    // returned, so if inserting after 7 gives 12, the next goes after 12.
                    playlist.Insert(after, track[iTagManager.Audio.Uri].Value, track).ContinueWith(t => iNetwork.Schedule(() =>
                    {
                        if (t.IsFaulted)
                        {
                            // A failure ends the chain: tracks already inserted stay and
                            // aInsertedCount is not called.
                            aError(t.Exception.InnerException.Message);
                            return;
                        }
                        after = t.Result;
                        inserted.Add(t.Result);
                        next();
                    }));
                };
                next();
            }, aError);
        }

        /// <summary>
        /// Calls back with the tracks of aData in order, containers replaced by what they hold.
        /// </summary>
        private void Collect(IProxyMediaEndpoint aEndpoint, IEnumerable<IMediaDatum> aData, Func<IMediaDatum, bool> aFilter, Action<List<IMediaDatum>> aTracks, Action<string> aError)
        {
            var tracks = new List<IMediaDatum>();
            var collector = new TrackCollector(iNetwork, aEndpoint);
            collector.Start(aData, d =>
            {
                if (aFilter(d))
                {
                    tracks.Add(d);
                }
                // Always true, so filtered-out tracks are skipped without ending the browse.
                return true;
            }, () =>
            {
                // The collector is disposed before either callback, on completion and on failure
                // alike.
                collector.Dispose();
                aTracks(tracks);
            }, () =>
            {
                collector.Dispose();
                aError("Unable to read from " + aEndpoint.Name);
            });
        }

        public void Dispose()
        {
            // Only the start of the insert stage checks this flag; a collection under way still
            // runs to its end.
            iDisposed = true;
        }
    }
}

/*
 * Gathers tracks for a set of media datums from one endpoint, then either creates a new playlist
 * from them or appends them to an existing one through the playlists controller's command queue.
 * Each instance runs one collection only: Create or Append calls CollectTracks on the watchable
 * thread, and the tracks are gathered asynchronously. A single create or update command is then
 * sent, and the outcome is scheduled back to the watchable thread as iActionComplete with the
 * track count, or as iActionError. Dispose cancels the shared token, after which no pending step
 * reports anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using telreRen;


using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public class PlaylistTrackCollector : IPlaylistTrackCollector
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly ITagManager iTagManager;
        private readonly IProxyMediaEndpoint iMediaEndpoint;
        private readonly Action<UInt32> iActionComplete;
        private readonly Action iActionError;
        private readonly IPlaylistsController iPlaylists;
        private readonly ohLog.ILog iLog;
        private readonly IEnumerable<IMediaDatum> iMediaDatums;
        
        /// <summary>
        /// Set once a collection begins; CollectTracks asserts that it is still false, so Create
        /// and Append cannot both be used on one instance, and neither can be called twice.
        /// </summary>
        private bool iCollectionStarted;
        private TrackCollector iTrackCollector;
        /// <summary>
        /// Cancelled only by Dispose; every asynchronous step checks it before acting, so a
        /// disposed collector stays silent.
        /// </summary>
        private CancellationTokenSource iCollectorCancelTokenSource;
        private readonly IBrowseTreeSupport iBrowseTreeSupport;

        public PlaylistTrackCollector(IWatchableThread aWatchableThread, ITagManager aTagManager, ohLog.ILog aLog, IPlaylistsController aPlaylists, IBrowseTreeSupport aBrowseTreeSupport, IProxyMediaEndpoint aMediaEndpoint, IEnumerable<IMediaDatum> aMediaDatums, Action<UInt32> aActionComplete, Action aActionError)
        {
            iWatchableThread = aWatchableThread;
            iTagManager = aTagManager;
            iMediaEndpoint = aMediaEndpoint;
            iBrowseTreeSupport = aBrowseTreeSupport;
            iActionComplete = aActionComplete;
            iActionError = aActionError;
            iPlaylists = aPlaylists;
            iLog = aLog;
            iMediaDatums = aMediaDatums;

            iCollectorCancelTokenSource = new CancellationTokenSource();
        }

        public IProxyMediaEndpoint Endpoint
        {
            get { return iMediaEndpoint; }
        }

        public void Create(string aTitle)
        {
            Do.Assert(aTitle != String.Empty);
            CollectTracks(iMediaDatums, collectedTracks =>
            {
                // The collection may finish after Dispose, so a cancelled collector drops the
                // result instead of creating a playlist.
                if (iCollectorCancelTokenSource.IsCancellationRequested)
                {
                    return;
                }
                // A null list is how CollectTracks signals that collection failed.
                if (collectedTracks != null)
                {
                    var factory = new PlaylistsMediaDatumFactory(iTagManager, iBrowseTreeSupport);
                    List<IMediaMetadata> lMediaMetadatas = new List<IMediaMetadata>();

                    foreach (IMediaDatum datum in collectedTracks)
                    {
                        lMediaMetadatas.Add(datum);
                    }

                    // The new playlist's position is the current number of playlists, which places
                    // it last: with three playlists it gets position 3.
                    List<ICommand> commands = new List<ICommand>
                        {
                            new CommandCreate<IPlaylist>(factory.CreatePlaylist(lMediaMetadatas, aTitle, (uint)iPlaylists.WatchablePlaylists.Value.Count()))
                        };
                    IEnumerable<Task> result = iPlaylists.CommandQueue.Send(commands);
                    // One command is sent, so exactly one task is expected back.
                    Do.Assert(result.Count() == 1);

                    // The continuation may run on a task-pool thread, so it only inspects the task
                    // and logs; the callbacks are sent back to the watchable thread through
                    // Schedule.
                    Task.Factory.ContinueWhenAll(result.ToArray(), ts =>
                    {
                        bool error = false;
                        foreach (Task task in ts)
                        {
                            if (task.IsFaulted)
                            {
                                iLog.Write("Error in creating playlist: " + task.Exception.InnerException);
                                error = true;
                            }
                        }

                        iWatchableThread.Schedule(() =>
                        {
                            // Checked again on the watchable thread because Dispose may have run
                            // between the task finishing and this scheduled call.
                            if (!iCollectorCancelTokenSource.IsCancellationRequested)
                            {
                                if (!error)
                                {
                                    iActionComplete((uint)collectedTracks.Count());
                                }
                                else
                                {
                                    iActionError();
                                }
                            }
                        });
                    });
                }
                else
                {
                    // Failure is reported only if the collector has not been disposed.
                    if (!iCollectorCancelTokenSource.IsCancellationRequested)
                    {
                        iActionError();
                    }
                }

            });
        }

        public void Append(IPlaylist aPlaylist)
        {
            Do.Assert(aPlaylist != null);
            CollectTracks(iMediaDatums, collectedTracks =>
            {
                if (iCollectorCancelTokenSource.IsCancellationRequested)
                {
                    return;
                }
                if (collectedTracks != null)
                {
                    // A copy of the playlist's tracks is extended, so the original list is not
                    // changed; the update command carries a new Playlist built with this list.
                    IList<ITrack> playlistTracks = new List<ITrack>(aPlaylist.Tracks);
                    // Positions continue after the last track's, as removals leave gaps: a
                    // playlist whose last track is at 4 gets new tracks at 5, 6 and so on.
                    uint position = playlistTracks.Any() ? playlistTracks.Max(t => t.Position) + 1 : 0;
            
                    foreach (IMediaDatum datum in collectedTracks)
                    {
                        // Each collected datum becomes a track at the next position, in the order
                        // the collector produced them.
                        playlistTracks.Add(new Track(aPlaylist) { Position = position++, MediaDatum = datum});
                    }

                    List<ICommand> commands = new List<ICommand>
                        {
                            new CommandUpdate<IPlaylist>(new Playlist(aPlaylist) { Tracks = playlistTracks })
                        };
                    // Sent as one update of the whole playlist, with the same single-task
                    // completion handling as Create.
                    IEnumerable<Task> result = iPlaylists.CommandQueue.Send(commands);
                    Do.Assert(result.Count() == 1);

                    Task.Factory.ContinueWhenAll(result.ToArray(), ts =>
                    {
                        bool error = false;
                        foreach (Task task in ts)
                        {
                            if (task.IsFaulted)
                            {
                                iLog.Write("Error in updating playlist: " + task.Exception.InnerException);
                                error = true;
                            }
                        }
                        
                        iWatchableThread.Schedule(() =>
                        {
                            if (!iCollectorCancelTokenSource.IsCancellationRequested)
                            {
                                if (!error)
                                {
                                    iActionComplete((uint)collectedTracks.Count());
                                }
                                else
                                {
                                    iActionError();
                                }
                            }
                        });
                    });
                }
                else
                {
                    if (!iCollectorCancelTokenSource.IsCancellationRequested)
                    {
                        iActionError();
                    }
                }
            });
        }

        /// <summary>
        /// Starts the track collector over the datums and calls aCallback once, with either every
        /// datum it reported or null on failure. It must be called on the watchable thread and at
        /// most once per instance; if Dispose has already run, it returns without calling aCallback
        /// at all, so neither completion nor error is reported.
        /// </summary>
        private void CollectTracks(IEnumerable<IMediaDatum> aMediaDatums, Action<IEnumerable<IMediaDatum>> aCallback)
        {
            iWatchableThread.Assert();
            Do.Assert(!iCollectionStarted);
            Do.Assert(iTrackCollector == null);

            if (iCollectorCancelTokenSource.IsCancellationRequested)
            {
                return;
            }

            iCollectionStarted = true;

            var result = new List<IMediaDatum>();
            iTrackCollector = new TrackCollector(iWatchableThread, iMediaEndpoint);
            // The per-datum delegate appends to result and returns true for every datum; the third
            // delegate hands over the list and the fourth hands over null.
            iTrackCollector.Start(aMediaDatums, d =>
                                                {
                                                    result.Add(d);
                                                    return true;
                                                }, () => aCallback(result.AsEnumerable()), () => aCallback(null));
        }

        public void Dispose()
        {
            // Dispose may run only once, since the token must not already be cancelled.
            Do.Assert(!iCollectorCancelTokenSource.IsCancellationRequested);

            // Cancelling first makes any pending continuation or scheduled callback see the
            // request and return before the collector is torn down.
            iCollectorCancelTokenSource.Cancel();

            if (iTrackCollector != null)
            {
                iTrackCollector.Dispose();
                iTrackCollector = null;
            }
        }
    }
}

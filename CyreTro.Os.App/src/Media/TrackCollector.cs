/*
 * Works a single pending list from the front: tracks go to aOnTrack, and the first container met
 * is browsed, read whole, and its contents put back at the front, which gives depth-first order.
 * The list and the disposed flag are only changed inside work scheduled on the watchable thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Expands media datums into their tracks, in order, by browsing each container on the endpoint
    /// until only tracks are left. Every track goes to aOnTrack; aComplete follows the last one, or
    /// aError a failure. Callbacks run on the watchable thread and stop once disposed.
    /// </summary>
    public class TrackCollector : IDisposable
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly IProxyMediaEndpoint iEndpoint;
        private IMediaEndpointSession iSession;
        private bool iDisposed;

        public TrackCollector(IWatchableThread aWatchableThread, IProxyMediaEndpoint aEndpoint)
        {
            iWatchableThread = aWatchableThread;
            iEndpoint = aEndpoint;
        }

        public void Start(IEnumerable<IMediaDatum> aMediaDatums, Func<IMediaDatum, bool> aOnTrack, Action aComplete, Action aError)
        {
            // Copied so the caller's sequence is read once and this list can be consumed freely.
            var pending = new List<IMediaDatum>(aMediaDatums);
            iEndpoint.CreateSession("TrackCollector", aSession => iWatchableThread.Schedule(() =>
            {
                // A session that arrives after Dispose is closed without any callback; a null
                // session means none could be made, which is reported through aError.
                if (iDisposed || aSession == null)
                {
                    if (aSession != null)
                    {
                        aSession.Dispose();
                    }
                    else
                    {
                        aError();
                    }
                    return;
                }
                iSession = aSession;
                iSession.Error = e => iWatchableThread.Schedule(() =>
                {
                    if (!iDisposed)
                    {
                        aError();
                    }
                });
                Action next = null;
                next = () =>
                {
                    // A datum with no Type entries is a track; the loop stops at the first one
                    // that has any. When aOnTrack returns false the rest is dropped and aComplete
                    // still follows.
                    while (pending.Count > 0 && !pending[0].Type.Any())
                    {
                        if (!aOnTrack(pending[0]))
                        {
                            pending.Clear();
                            break;
                        }
                        pending.RemoveAt(0);
                    }
                    if (pending.Count == 0)
                    {
                        aComplete();
                        return;
                    }
                    var container = pending[0];
                    pending.RemoveAt(0);
                    iSession.Browse(container, () =>
                    {
                        var snapshot = iSession.Snapshot;
                        snapshot.Read(0, snapshot.Total, aFragment => iWatchableThread.Schedule(() =>
                        {
                            if (!iDisposed)
                            {
                                // Putting the contents in front keeps order: for [A, t1] where
                                // container A holds [t2, B], pending becomes [t2, B, t1], so t2 is
                                // emitted before B is browsed and t1 comes last.
                                pending.InsertRange(0, aFragment.Data);
                                next();
                            }
                        }));
                    });
                };
                next();
            }));
        }

        public void Dispose()
        {
            iWatchableThread.Schedule(() =>
            {
                iDisposed = true;
                if (iSession != null)
                {
                    iSession.Dispose();
                    iSession = null;
                }
            });
        }
    }
}

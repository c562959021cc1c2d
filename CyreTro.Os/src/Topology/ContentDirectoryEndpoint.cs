/*
 * Wraps a media server's content directory as a media endpoint whose sessions run queries and
 * expose the results as snapshots. Each CreateSession call builds a new session. Browse, List,
 * Match and Search each start one device query, and when the task completes the session swaps in a
 * ContentDirectorySnapshot built from the returned content. A snapshot reads pages from that
 * content on demand and maps each device object to a media datum through DeviceMetadata. Every
 * callback, whether success, error or fragment, is scheduled onto the watchable thread, so session
 * state is only read and written there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A media server as an endpoint the app browses: its library listed by album, artist, genre
    /// and composer, matched by field and searched as free text.
    /// </summary>
    internal class ContentDirectoryEndpoint : IProxyMediaEndpoint, IDevice
    {
        private readonly IWatchableThread iThread;
        private readonly ITagManager iTagManager;
        private readonly IDeviceContentDirectory iService;

        public ContentDirectoryEndpoint(IWatchableThread aThread, ITagManager aTagManager, string aUdn, IDeviceContentDirectory aService)
        {
            iThread = aThread;
            iTagManager = aTagManager;
            iService = aService;
            Udn = aUdn;
        }

        public string Udn { get; private set; }
        /// <summary>
        /// The id is the device UDN, so the two always agree.
        /// </summary>
        public string Id { get { return Udn; } }
        public string Name { get { return iService.Name; } }
        public string ManufacturerName { get { return iService.ManufacturerName; } }
        /// <summary>
        /// The endpoint is its own device.
        /// </summary>
        public IDevice Device { get { return this; } }

        public bool SupportsList()
        {
            return iService.CanList;
        }

        public bool SupportsSearch()
        {
            return iService.CanSearch;
        }

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback)
        {
            // The session is delivered through the watchable thread even though nothing is
            // awaited, so callers always get it later, on that thread; aId is not used.
            iThread.Schedule(() => aCallback(new ContentDirectorySession(iThread, iTagManager, iService)));
        }

        public void Dispose()
        {
        }
    }

    internal class ContentDirectorySession : IMediaEndpointSession
    {
        private readonly IWatchableThread iThread;
        private readonly ITagManager iTagManager;
        private readonly IDeviceContentDirectory iService;
        /// <summary>
        /// Replaced whole by each successful query; it starts as an empty snapshot, so it is never
        /// null.
        /// </summary>
        private IWatchableSnapshot<IMediaDatum> iSnapshot;
        private Action<MediaEndpointSessionError> iError;
        /// <summary>
        /// Set by Dispose; results that arrive afterwards are dropped.
        /// </summary>
        private bool iDisposed;

        public ContentDirectorySession(IWatchableThread aThread, ITagManager aTagManager, IDeviceContentDirectory aService)
        {
            iThread = aThread;
            iTagManager = aTagManager;
            iService = aService;
            iSnapshot = new ContentDirectorySnapshot(aThread, aTagManager, null);
        }

        public IWatchableSnapshot<IMediaDatum> Snapshot
        {
            get { return iSnapshot; }
        }

        public Action<MediaEndpointSessionError> Error
        {
            set { iError = value; }
        }

        /// <summary>
        /// A null datum is the root of the folder tree.
        /// </summary>
        public void Browse(IMediaDatum aDatum, Action aCallback)
        {
            Run(iService.Browse((aDatum == null) ? "0" : aDatum.Id), aCallback);
        }

        public void List(ITag aTag, Action aCallback)
        {
            // The tag is turned into the device's key first; for example, an album-title tag lists
            // by "album".
            Run(iService.List(DeviceMetadata.Key(iTagManager, aTag)), aCallback);
        }

        public void Link(ITag aTag, string aValue, Action aCallback)
        {
            // This endpoint offers no linking, so every call throws.
            throw new NotSupportedException();
        }

        public void Match(ITag aTag, string aValue, Action aCallback)
        {
            Run(iService.Match(DeviceMetadata.Key(iTagManager, aTag), aValue), aCallback);
        }

        public void Search(string aValue, Action aCallback)
        {
            Run(iService.Search(aValue), aCallback);
        }

        /// <summary>
        /// The new snapshot replaces the old one on the watchable thread, then the callback runs
        /// there; a failed query reports a generic error instead.
        /// </summary>
        private void Run(Task<IDeviceContent> aQuery, Action aCallback)
        {
            // The continuation may run on a pool thread; scheduling back onto the watchable thread
            // keeps iSnapshot, iError and iDisposed on one thread.
            aQuery.ContinueWith(t => iThread.Schedule(() =>
            {
                // Checked on the watchable thread, where a disposed session neither reports errors
                // nor calls back.
                if (iDisposed)
                {
                    return;
                }
                // A failed query keeps the previous snapshot and skips the callback; with no error
                // handler set, nothing is reported.
                if (t.IsFaulted)
                {
                    if (iError != null)
                    {
                        iError(MediaEndpointSessionError.Generic);
                    }
                    return;
                }
                // The snapshot is replaced before the callback, so the callback already sees the
                // new results.
                iSnapshot = new ContentDirectorySnapshot(iThread, iTagManager, t.Result);
                aCallback();
            }));
        }

        public void Dispose()
        {
            iDisposed = true;
        }
    }

    internal class ContentDirectorySnapshot : IWatchableSnapshot<IMediaDatum>
    {
        private readonly IWatchableThread iThread;
        private readonly ITagManager iTagManager;
        private readonly IDeviceContent iContent;

        /// <summary>
        /// A null content is an empty snapshot.
        /// </summary>
        public ContentDirectorySnapshot(IWatchableThread aThread, ITagManager aTagManager, IDeviceContent aContent)
        {
            iThread = aThread;
            iTagManager = aTagManager;
            iContent = aContent;
        }

        public uint Total
        {
            // An empty snapshot has no items.
            get { return (iContent == null) ? 0 : iContent.Total; }
        }

        public IEnumerable<uint> Alpha
        {
            // With no content there is no alpha index either.
            get { return (iContent == null) ? null : iContent.Alpha; }
        }

        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<IMediaDatum>> aCallback)
        {
            if (iContent == null)
            {
                // Even an empty read answers later on the watchable thread, with a fragment at the
                // requested index holding no data.
                iThread.Schedule(() => aCallback(new Fragment<IMediaDatum>(aIndex, new IMediaDatum[0])));
                return;
            }
            iContent.Read(aIndex, aCount).ContinueWith(t => iThread.Schedule(() =>
            {
                // A failed or cancelled read sends no fragment, so the caller gets no callback in
                // those cases.
                if (!t.IsFaulted && !aCancellationToken.IsCancellationRequested)
                {
                    // The array is built here, so the fragment holds finished datums rather than a
                    // deferred query.
                    aCallback(new Fragment<IMediaDatum>(aIndex, t.Result.Select(o => DeviceMetadata.ToDatum(iTagManager, o)).ToArray()));
                }
            }));
        }
    }

    /// <summary>
    /// One page of items, where Index is the snapshot position of the first item in Data.
    /// </summary>
    internal class Fragment<T> : IWatchableFragment<T>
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

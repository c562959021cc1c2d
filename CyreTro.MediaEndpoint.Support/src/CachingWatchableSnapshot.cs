/*
 * Serves ranged reads of a snapshot through an index cache and converts items to media data on
 * delivery. Read takes the longest run of cached items that starts at the requested index. If that
 * run covers the whole request, Read schedules the result on the watchable thread; otherwise it
 * fetches only the remainder from the underlying snapshot. Fetched items are cached and joined to
 * the cached run on the watchable thread, so every cache write and every callback happens there. A
 * read that has been cancelled by then produces no callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public class CachingWatchableSnapshot<T> : IWatchableSnapshot<IMediaDatum>
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly ISnapshot<T> iSnapshot;
        private readonly Func<T, IMediaDatum> iCreateMediaDatum;
        private readonly Action<Exception> iErrorCallback;
        private readonly Action iSnapshotChangedCallback;
        private const int kMaxContentCacheSize = 500;
        private IContentCache<T> iContentCache;

        public CachingWatchableSnapshot(IWatchableThread aWatchableThread, ISnapshot<T> aSnapshot, Func<T, IMediaDatum> aCreateMediaDatum, Action<Exception> aErrorCallback, Action aSnapshotChangedCallback)
        {
            iWatchableThread = aWatchableThread;
            iSnapshot = aSnapshot;
            iCreateMediaDatum = aCreateMediaDatum;
            iErrorCallback = aErrorCallback;
            iContentCache = new DictionaryBackedContentCache<T>(kMaxContentCacheSize);
            iSnapshotChangedCallback = aSnapshotChangedCallback;
        }

        public IEnumerable<uint> Alpha
        {
            get { return null; }
        }

        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<IMediaDatum>> aCallback)
        {
            List<T> cachedItems = new List<T>();

            // The loop stops at the first miss, so only a contiguous run from aIndex is reused. A
            // cached item that sits after a gap is fetched again.
            for (uint i = aIndex; i < aIndex + aCount; i++)
            {
                T outObject;
                if (iContentCache.TryGet((int) i, out outObject))
                {
                    cachedItems.Add(outObject);
                }
                else
                {
                    break;
                }
            }

            // An aCount of 0 also lands here and delivers an empty fragment.
            if (cachedItems.Count == aCount)
            {
                // Everything available in the cache, return without fetching.
                iWatchableThread.Schedule(() =>
                {
                    if (!aCancellationToken.IsCancellationRequested)
                    {
                        aCallback.Invoke(new WatchableFragment<T>(aIndex, cachedItems, iCreateMediaDatum));
                    }
                });
            }
            else
            {
                // Example: aIndex 10 and aCount 5, with items 10 and 11 cached but not 12. Then
                // readIndex is 12 and readCount is 3, and the callback gets one fragment at index
                // 10 holding all five items.
                uint readIndex = aIndex + (uint)cachedItems.Count;
                uint readCount = aCount - (uint) cachedItems.Count;

                iSnapshot.Read(readIndex, readCount, aCancellationToken, fragment =>
                {
                    iWatchableThread.Schedule(() =>
                    {
                        if (!aCancellationToken.IsCancellationRequested)
                        {
                            cachedItems.AddRange(fragment.Data);
                            // Fetched data is stored from readIndex onward; fragment.Index is not
                            // consulted.
                            iContentCache.AddRange((int)readIndex, fragment.Data.ToList());

                            aCallback.Invoke(new WatchableFragment<T>(aIndex, cachedItems, iCreateMediaDatum));
                        }
                    });
                },
                iErrorCallback,
                iSnapshotChangedCallback);
            }
        }

        public uint Total
        {
            get { return iSnapshot.Total; }
        }
    }
}

/*
 * Adds a Read overload that passes CancellationToken.None, for callers that have no token and
 * never cancel.
 */
using System;
using System.Threading;

namespace CyreTro.Os.App
{
    public static class WatchableSnapshotExtensions
    {
        /// <summary>
        /// A read that is never cancelled.
        /// </summary>
        public static void Read<T>(this IWatchableSnapshot<T> aSnapshot, uint aIndex, uint aCount, Action<IWatchableFragment<T>> aCallback)
        {
            aSnapshot.Read(aIndex, aCount, CancellationToken.None, aCallback);
        }
    }
}

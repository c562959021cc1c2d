/*
 * Adds Sort to watchable media snapshots. It builds an OrderedWatchableSnapshot with the given
 * comparer inside a task started by Task.Factory.StartNew and passes the token both to the
 * snapshot and to StartNew. Cancelling before the task starts therefore cancels the task.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public static class SnapshotExtensions
    {
        public static Task<IWatchableSnapshot<IMediaDatum>> Sort(this IWatchableSnapshot<IMediaDatum> aSnapshot, IComparer<IMediaDatum> aComparer, CancellationToken aCancellationToken)
        {
            return Task.Factory.StartNew<IWatchableSnapshot<IMediaDatum>>(() => new OrderedWatchableSnapshot(aSnapshot, aComparer, aCancellationToken), aCancellationToken);
        }
    }
}

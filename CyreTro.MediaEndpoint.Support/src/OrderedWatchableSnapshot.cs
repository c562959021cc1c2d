/*
 * Copies a watchable snapshot's whole contents into a list sorted with the given comparer. The
 * constructor blocks until the source delivers its fragment or the token is cancelled. Later Reads
 * serve ranges of that sorted list.
 */
using System.Threading;
using CyreTro.Os.App;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.MediaEndpoint.Support
{
    public class OrderedWatchableSnapshot : IWatchableSnapshot<IMediaDatum>
    {
        private List<IMediaDatum> iContents;

        public OrderedWatchableSnapshot(IWatchableSnapshot<IMediaDatum> aSnapshot, IComparer<IMediaDatum> aComparer, CancellationToken aCancellationToken)
        {
            var waitHandle = new AutoResetEvent(false);
            
            aSnapshot.Read(0, aSnapshot.Total, aCancellationToken, fragment =>
            {
                iContents = fragment.Data.OrderBy(t => t, aComparer).ToList();
                waitHandle.Set();
            });

            // Cancellation also releases the wait, so the constructor does not block forever on a
            // read that never calls back.
            aCancellationToken.Register(() => waitHandle.Set());

            waitHandle.WaitOne();

            // Throws only if cancellation released the wait before any data arrived; data that
            // arrived first is kept.
            if (iContents == null) aCancellationToken.ThrowIfCancellationRequested();
        }

        public IEnumerable<uint> Alpha
        {
            get { return null; }
        }

        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, System.Action<IWatchableFragment<IMediaDatum>> aCallback)
        {
            // Each item is passed through unchanged by the identity function.
            aCallback(new WatchableFragment<IMediaDatum>(aIndex, iContents.Skip((int)aIndex).Take((int)aCount), t => t));
        }

        public uint Total
        {
            get { return (uint)iContents.Count; }
        }
    }
}

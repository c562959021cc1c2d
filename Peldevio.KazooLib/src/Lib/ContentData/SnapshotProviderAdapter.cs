/*
 * Holds one snapshot and one callback and passes the snapshot between them, so whichever of
 * SetSnapshot and Bind comes second delivers the stored snapshot. Both check that they run on the
 * watchable thread through iThread.Assert.
 */
using System;
using CyreTro.Os.App;
using Peldevio.KazooLib.Views.ContentView;

namespace Peldevio.KazooLib.Lib.ContentData
{
	public class SnapshotProviderAdapter : ISnapshotProvider<IMediaDatum>
	{
        private readonly IWatchableThread iThread;
        private Action<IWatchableSnapshot<IMediaDatum>> iCallback;
        private IWatchableSnapshot<IMediaDatum> iSnapshot;

        public SnapshotProviderAdapter(IWatchableThread aThread)
		{
            iThread = aThread;
        }

        public void SetSnapshot(IWatchableSnapshot<IMediaDatum> aWatchableSnapshot)
        {
            iThread.Assert();
            iSnapshot = aWatchableSnapshot;
            if (iCallback != null)
            {
                iCallback(aWatchableSnapshot);
            }
        }

        public void Bind(Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            iThread.Assert();
            iCallback = aCallback;
            if (iSnapshot != null)
            {
                // The replay lets a late binder still receive a snapshot set earlier. A second
                // Bind replaces the first callback, and Unbind keeps the stored snapshot for the
                // next Bind.
                iCallback(iSnapshot);
            }
        }

        public void Unbind()
        {
            iCallback = null;
        }
    }
}

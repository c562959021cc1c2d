/*
 * Supplies a browse result as a snapshot: Bind browses the given item through the session and then
 * passes the session's Snapshot to the callback; Unbind does nothing.
 */
namespace Peldevio.KazooLib.Lib.ContentData {
    using System;

    using CyreTro.Os.App;

    using Peldevio.KazooLib.Views.ContentView;

    public class SnapshotProviderBrowse : ISnapshotProvider<IMediaDatum>
    {
        private IMediaEndpointSession iMediaServerSession;
        private IMediaDatum iMediaDatum;

        public SnapshotProviderBrowse(IMediaEndpointSession aMediaServerSession, IMediaDatum aMediaDatum) {
            iMediaServerSession = aMediaServerSession;
            iMediaDatum = aMediaDatum;
            Do.Assert(iMediaServerSession != null, "bug #95032288 - iMediaServerSession is null");
        }

        public void Bind(Action<IWatchableSnapshot<IMediaDatum>> aCallback) {
            // Snapshot is read inside the completion callback, after the browse has finished.
            iMediaServerSession.Browse(iMediaDatum, () => aCallback(iMediaServerSession.Snapshot));
        }

        public void Unbind() {
        }
    }
}

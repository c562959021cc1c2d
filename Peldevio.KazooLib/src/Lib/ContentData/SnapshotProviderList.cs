/*
 * Supplies a tag listing as a snapshot: Bind asks the session to list items for the stored tag and
 * passes the session's Snapshot to the callback once listing completes; Unbind does nothing.
 */
namespace Peldevio.KazooLib.Lib.ContentData {
    using System;
    using CyreTro.Os.App;

    using Peldevio.KazooLib.Views.ContentView;

    public class SnapshotProviderList : ISnapshotProvider<IMediaDatum> {
        private IMediaEndpointSession iMediaServerSession;
        private ITag iTag;

        public SnapshotProviderList(IMediaEndpointSession aMediaServerSession, ITag aTag) {
            iMediaServerSession = aMediaServerSession;
            iTag = aTag;
        }

        public void Bind(Action<IWatchableSnapshot<IMediaDatum>> aCallback) {
            iMediaServerSession.List(iTag, () => aCallback(iMediaServerSession.Snapshot));
        }

        public void Unbind() {
        }
    }
}

/*
 * Supplies the snapshot for a linked search: Bind asks the endpoint session to link on the tag and
 * search value given at construction, and when the session signals completion it passes the
 * session's Snapshot to the callback.
 */
using System;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib.ContentData
{
    public class SnapshotProviderLink: Peldevio.KazooLib.Views.ContentView.ISnapshotProvider<IMediaDatum>
    {
        private IMediaEndpointSession iMediaServerSession;
        private string iSearchValue;
        private ITag iTag;

        public SnapshotProviderLink(IMediaEndpointSession aMediaServerSession, ITag aTag, string aSearchValue)
        {
            iMediaServerSession = aMediaServerSession;
            iTag = aTag;
            iSearchValue = aSearchValue;
        }

        public void Bind(Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            iMediaServerSession.Link(iTag, iSearchValue, () =>
            {
                // Snapshot is read when the completion runs, not when Bind is called.
                aCallback(iMediaServerSession.Snapshot);
            });
        }

        public void Unbind()
        {

        }
    }
}

/*
 * Runs a match by tag and value on the media session and hands the session's snapshot to the
 * callback once the match completes.
 */
using System;
using CyreTro.Os.App;
using Peldevio.KazooLib.Views.ContentView;

namespace Peldevio.KazooLib.Lib.ContentData
{
	public class SnapshotProviderMatch : ISnapshotProvider<IMediaDatum>
	{
	    private IMediaEndpointSession iMediaServerSession;
		private string iSearchValue;
		private ITag iTag;

		public SnapshotProviderMatch(IMediaEndpointSession aMediaServerSession, ITag aTag, string aSearchValue)
		{
			iMediaServerSession = aMediaServerSession;
			iTag = aTag;
			iSearchValue = aSearchValue;
		}

        public void Bind(Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            // Snapshot is read inside the completion delegate, so the callback gets the session's
            // snapshot as it stands at that moment.
            iMediaServerSession.Match(iTag, iSearchValue, delegate { aCallback(iMediaServerSession.Snapshot); });
        }

        public void Unbind()
        {
        }
    }
}

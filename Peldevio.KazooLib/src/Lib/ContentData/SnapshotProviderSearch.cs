/*
 * Runs a text search on the media session and passes the session's snapshot to the callback once
 * the search completes.
 */
using System;
using CyreTro.Os.App;
using Peldevio.KazooLib.Views.ContentView;

namespace Peldevio.KazooLib.Lib.ContentData
{
	public class SnapshotProviderSearch : ISnapshotProvider<IMediaDatum>
	{
	    private IMediaEndpointSession iMediaServerSession;
		private string iSearchValue;

		public SnapshotProviderSearch(IMediaEndpointSession aMediaServerSession, string aSearchValue)
		{
			iMediaServerSession = aMediaServerSession;
			iSearchValue = aSearchValue;
		}

        public void Bind(Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            iMediaServerSession.Search(iSearchValue, delegate { aCallback(iMediaServerSession.Snapshot); });
        }

        /// <summary>
        /// Unbind does nothing here, so it does not cancel a search that has already started.
        /// </summary>
        public void Unbind()
        {
        }
    }
}

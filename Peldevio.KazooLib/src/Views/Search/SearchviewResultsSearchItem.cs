/*
 * Concrete search result tile whose data comes from a SnapshotProviderSearch built on the endpoint
 * session and the search string. It passes every constructor argument straight to
 * SearchViewResultsItem and supplies only OnCreateData. The thread and tag arguments reach
 * OnCreateData but are not used there.
 */
using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views.ContentView;
using Peldevio.KazooLib.Widgets;


namespace Peldevio.KazooLib.Views.Search
{
    internal class SearchviewResultsSearchItem : SearchViewResultsItem
    {
        public SearchviewResultsSearchItem(
            IWatchableThread aThread, 
            SearchRootView aTabWidget, 
            IProxyMediaEndpoint aMediaEndpoint, 
            ContentBrowser aContentBrowser,
            string aName, 
            ITag aTag, 
            string aSearch, 
            System.Action<SearchViewResultsItem> aSearchResultsReturned,
            System.Action<string> aTabSelected,
            CreateSessionActionWidget aCreateSessionActionWidget
            )
            : base(aThread, aTabWidget, aMediaEndpoint, aContentBrowser, aName, aTag, aSearch, aSearchResultsReturned, aTabSelected, aCreateSessionActionWidget)
        {
        }

        protected override ISnapshotProvider<IMediaDatum> OnCreateData(IWatchableThread aThread, IMediaEndpointSession aSession, ITag aTag, string aSearch)
        {
            return new Lib.ContentData.SnapshotProviderSearch(aSession, aSearch);
        }
    }
}

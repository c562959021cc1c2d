/*
 * Concrete search result tab whose data comes from a SnapshotProviderSearch built on the endpoint
 * session and the search string. It passes every constructor argument straight to
 * SearchViewResultsTab and supplies only OnCreateData. The thread and tag arguments reach
 * OnCreateData but are not used there.
 */
using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views.ContentView;
using Peldevio.KazooLib.Widgets;


namespace Peldevio.KazooLib.Views.Search
{
    internal class SearchviewResultsSearchTab : SearchViewResultsTab
    {
        public SearchviewResultsSearchTab(
            IWatchableThread aThread, 
            TabWidget aTabWidget, 
            IProxyMediaEndpoint aMediaEndpoint, 
            ContentTabBrowser aContentTabBrowser,
            string aName, 
            ITag aTag, 
            string aSearch, 
            System.Action<SearchViewResultsTab> aSearchResultsReturned,
            System.Action<string> aTabSelected,
            CreateSessionActionWidget aCreateSessionActionWidget
            )
            : base(aThread, aTabWidget, aMediaEndpoint, aContentTabBrowser, aName, aTag, aSearch, aSearchResultsReturned, aTabSelected, aCreateSessionActionWidget)
        {
        }

        protected override ISnapshotProvider<IMediaDatum> OnCreateData(IWatchableThread aThread, IMediaEndpointSession aSession, ITag aTag, string aSearch)
        {
            return new Lib.ContentData.SnapshotProviderSearch(aSession, aSearch);
        }
    }
}

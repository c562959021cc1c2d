/*
 * Supplies the query behind a search-result tab. The base creates the tab hidden and asks for a
 * session; on arrival it calls OnCreateData, binds Callback and navigates if Show came first.
 * Callback reveals the tab with a count label only when hits exist. Only the provider kind differs
 * from the search variant.
 */
using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views.ContentView;
using Peldevio.KazooLib.Widgets;


namespace Peldevio.KazooLib.Views.Search
{
    /// <summary>
    /// Tab variant whose results match aSearch against the given tag.
    /// </summary>
    internal class SearchviewResultsMatchTab : SearchViewResultsTab
    {
        /// <summary>
        /// Arguments go straight to the base, which creates and hides the tab before any session
        /// exists.
        /// </summary>
        public SearchviewResultsMatchTab(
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

        /// <summary>
        /// Uses the tag, unlike the full-text search variant.
        /// </summary>
        protected override ISnapshotProvider<IMediaDatum> OnCreateData(IWatchableThread aThread, IMediaEndpointSession aSession, ITag aTag, string aSearch)
        {
            // Runs only for a session that arrives before disposal; aThread goes unused here.
            return new Lib.ContentData.SnapshotProviderMatch(aSession, aTag, aSearch);
        }
    }
}

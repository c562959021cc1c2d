/*
 * Supplies the query behind a search-result tile. The base class asks for a session, and when one
 * arrives before disposal it calls OnCreateData and binds the returned provider to its Callback.
 * That callback records the hit count, shows or hides the tile and tells the owner. Only the kind
 * of provider differs from the search variant.
 */
using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views.ContentView;
using Peldevio.KazooLib.Widgets;


namespace Peldevio.KazooLib.Views.Search
{
    /// <summary>
    /// Tile variant whose results match aSearch against the given tag.
    /// </summary>
    internal class SearchviewResultsMatchItem : SearchViewResultsItem
    {
        /// <summary>
        /// All arguments pass unchanged to the base; aTabWidget is the SearchRootView on which the
        /// base creates the tile.
        /// </summary>
        public SearchviewResultsMatchItem(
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

        /// <summary>
        /// The tag narrows the match, unlike the search variant.
        /// </summary>
        protected override ISnapshotProvider<IMediaDatum> OnCreateData(IWatchableThread aThread, IMediaEndpointSession aSession, ITag aTag, string aSearch)
        {
            // The base calls this for each session it keeps, so a replacement session gets a fresh
            // provider; aThread goes unused here.
            return new Lib.ContentData.SnapshotProviderMatch(aSession, aTag, aSearch);
        }
    }
}

/*
 * Base for a search result category shown as a tile on the search root view. The constructor
 * requests a media endpoint session through a callback and builds the tile. When the session
 * arrives, the subclass's OnCreateData creates a snapshot provider whose updates go to Callback,
 * which stores the count, shows or hides the category and hands the snapshot to the adapter.
 * Clicking the tile hides the search view and opens the adapter's results in the content browser.
 * Dispose sets a flag so that a session arriving later is released instead of used.
 */
using System;

using Peldevio.KazooLib.Views.ContentView;

using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;


namespace Peldevio.KazooLib.Views.Search
{
    abstract class SearchViewResultsItem : ISearchViewResults
    {
        private readonly string iName;
        private IMediaEndpointSession iSession;
        private IViewControl iTile;

        private readonly Lib.ContentData.SnapshotProviderAdapter iSnapshotProviderAdapter;
        private ISnapshotProvider<IMediaDatum> iData;

        bool iDisposed = false;

        private Action<SearchViewResultsItem> iActionResultsReturned;
        private uint iCount;
        private SearchRootView iSearchRootView;
        private Action<string> iTabSelected;
        private ContentBrowser iContentBrowser;

        public SearchViewResultsItem(
            IWatchableThread aThread, 
            SearchRootView aSearchRootView, 
            IProxyMediaEndpoint aMediaEndpoint, 
            ContentBrowser aContentBrowser,
            string aName, 
            ITag aTag, 
            string aSearch, 
            Action<SearchViewResultsItem> aSearchResultsReturned,
            Action<string> aTabSelected,
            CreateSessionActionWidget aCreateSessionActionWidget
            )
        {
            iContentBrowser = aContentBrowser;
            iName = aName;
            iSearchRootView = aSearchRootView;
            iActionResultsReturned = aSearchResultsReturned;
            iTabSelected = aTabSelected;

            iSnapshotProviderAdapter = new Lib.ContentData.SnapshotProviderAdapter(aThread);

            iDisposed = false;

            // create session
            aCreateSessionActionWidget.Create(
                "SearchViewResultsItem.SearchViewResultsItem", 
                session =>
                {
                    // A session delivered after Dispose is disposed at once; otherwise any earlier
                    // session is released before the new one is stored and bound.
                    if (!iDisposed)
                    {
                        if (iSession != null)
                        {
                            iSession.Dispose();
                            iSession = null;
                        }

                        iSession = session;
                        iData = OnCreateData(aThread, iSession, aTag, aSearch);
                        iData.Bind(Callback);
                    }
                    else
                    {
                        session.Dispose();
                    }
                }
            );

            Show();
        }

        public void Show()
        {
            string lTitle = iName;
            bool lVisible = false;

            // Show rebuilds the tile, keeping the title (which may already carry a count) and the
            // visibility of the tile it replaces; a first call uses the name and leaves the tile
            // hidden.
            if (iTile != null)
            {
                lVisible = iTile.Container.Visible;
                lTitle = iTile.Title;
                iTile.Dispose();
            }

            iTile =
                iSearchRootView.CreateContainer(
                    iName,
                    name =>
                        {
                            if (!iDisposed)
                            {
                                Navigate();
                            }
                            // The tab-selected callback runs even after Dispose; only navigation
                            // is skipped.
                            iTabSelected(iName);
                        }
                );

            iTile.Title = lTitle;
            iTile.Container.Visible = lVisible;
        }

        protected abstract ISnapshotProvider<IMediaDatum> OnCreateData(IWatchableThread aThread, IMediaEndpointSession aSession, ITag aTag, string aSearch);

        public string Name
        {
            get
            {
                return iName;
            }
        }

        public uint Count
        {
            get
            {
                return iCount;
            }
        }

        private void Navigate()
        {
            {
                iSearchRootView.Container.Visible = false;
                iContentBrowser.NavigateWithSnapshotProvider(iSnapshotProviderAdapter, iName, false);
            }
        }

        /// <summary>
        /// Runs for each snapshot from the bound provider. With results, the tab is shown, the tile
        /// is retitled (for example "Albums (12)" for 12 results), and the adapter gets the
        /// snapshot that navigation will use. Either way, the owner is told through the
        /// results-returned callback.
        /// </summary>
        private void Callback(IWatchableSnapshot<IMediaDatum> aWatchableSnapshot)
        {
            iCount = aWatchableSnapshot.Total;

            if (aWatchableSnapshot.Total > 0)
            {
                iSearchRootView.ShowTab(iName);

                iTile.Title = string.Format("{0} ({1})", iName, aWatchableSnapshot.Total);
                iSnapshotProviderAdapter.SetSnapshot(aWatchableSnapshot);
            }
            else
            {
                iSearchRootView.HideTab(iName);
            }

            iActionResultsReturned(this);
        }

        public void Dispose()
        {
            // Only the flag and the session are handled here; the tile is not disposed.
            iDisposed = true;

            if (iSession != null)
            {
                iSession.Dispose();
            }
        }
    }
}

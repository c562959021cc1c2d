/*
 * Base for a search result category shown as a tab in a TabWidget. The constructor creates the tab
 * hidden and requests a media endpoint session. Once the session arrives, the subclass's
 * OnCreateData builds a snapshot provider bound to Callback, which records the count, shows the
 * tab with its count or hides it, and gives the snapshot to the adapter that NavigateTab opens.
 * Show can be called before or after the session arrives: iOpen remembers the request, so
 * navigation happens as soon as a session exists.
 */
using System;

using Peldevio.KazooLib.Views.ContentView;

using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;


namespace Peldevio.KazooLib.Views.Search
{
    abstract class SearchViewResultsTab : ISearchViewResults
    {
        private readonly ContentTabBrowser iContentTabBrowser;
        private readonly string iName;
        private IMediaEndpointSession iSession;
        private TabWidget iTabWidget;
        private CyreTro.Org.JHtmlButton iButton;

        private readonly Lib.ContentData.SnapshotProviderAdapter iSnapshotProviderAdapter;
        private ISnapshotProvider<IMediaDatum> iData;

        bool iDisposed = false;
        /// <summary>
        /// Set by Show; lets the session callback navigate when the tab was opened before a session
        /// existed.
        /// </summary>
        bool iOpen = false;

        private Action<SearchViewResultsTab> iActionResultsReturned;
        private uint iCount;
        private Action<string> iTabSelected;

        public SearchViewResultsTab(
            IWatchableThread aThread, 
            TabWidget aTabWidget, 
            IProxyMediaEndpoint aMediaEndpoint, 
            ContentTabBrowser aContentTabBrowser, 
            string aName, 
            ITag aTag, 
            string aSearch, 
            Action<SearchViewResultsTab> aSearchResultsReturned,
            Action<string> aTabSelected,
            CreateSessionActionWidget aCreateSessionActionWidget
            )
        {
            iContentTabBrowser = aContentTabBrowser;
            iName = aName;
            iTabWidget = aTabWidget;
            iActionResultsReturned = aSearchResultsReturned;
            iTabSelected = aTabSelected;

            iSnapshotProviderAdapter = new Lib.ContentData.SnapshotProviderAdapter(aThread);

            iDisposed = false;
            iOpen = false;

            // create session
            aCreateSessionActionWidget.Create(
                "SearchViewResultsTab.SearchViewResultsTab", 
                session =>
                {
                    // A session arriving after Dispose is released; otherwise it replaces and
                    // disposes any earlier one before the provider is created and bound.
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

                        if (iOpen)
                        {
                            Navigate();
                        }
                    }
                    else
                    {
                        session.Dispose();
                    }
                }
            );

            // create tab
            iButton = aTabWidget.CreateTab(
                        aName, 
                        name =>
                            {
                                if (!iDisposed)
                                {
                                    Navigate();
                                }
                                // The tab-selected callback runs even after Dispose; only
                                // navigation is skipped.
                                iTabSelected(aName);
                            }
                        );

            // The tab stays hidden until Callback reports at least one result.
            iTabWidget.HideTab(aName);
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
                iTabWidget.SetSelectedTab(iName);
                iContentTabBrowser.NavigateTab(iName, iSnapshotProviderAdapter);
            }
        }

        public void Show()
        {
            iOpen = true;

            // Without a session there is nothing to navigate yet; the session callback does it
            // later because iOpen is now set.
            if (iSession != null)
            {
                Navigate();
            }

            iTabWidget.SetSelectedTab(iName);
        }

        private void Callback(IWatchableSnapshot<IMediaDatum> aWatchableSnapshot)
        {
            iCount = aWatchableSnapshot.Total;
            
            if (aWatchableSnapshot.Total > 0)
            {
                iTabWidget.ShowTab(iName);

                // The count is written as HTML in the button, for example "Tracks
                // <small>(5)</small>" for 5 results, with iName inserted as it stands.
                iButton.Html = string.Format("{0} <small>({1})</small>", iName, aWatchableSnapshot.Total);

                iSnapshotProviderAdapter.SetSnapshot(aWatchableSnapshot);
            }
            else
            {
                iTabWidget.HideTab(iName);
            }

            // The owner is notified whether or not there were results, so it can act on each
            // category's count.
            iActionResultsReturned(this);
        }

        public void Dispose()
        {
            iDisposed = true;

            if (iSession != null)
            {
                iSession.Dispose();
            }
        }
    }
}

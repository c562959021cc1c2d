/*
 * Runs a search against the media endpoint and presents the results per category, choosing which
 * category to open once all of them have reported. Each search tears down the previous controls,
 * then adds a session-action widget, a spinner and a fresh session from the injected factory. The
 * session's Search returns one result object per category. Those results report back through a
 * shared callback; once every one has reported, the spinner is removed and either the chosen
 * category or a no-results message is shown. Show, Hide and Refresh pass through to the current
 * session, and Dispose disposes the handler before tearing everything down.
 */
using Peldevio.KazooLib.Lib;
using System;
using System.Collections.Generic;
using Peldevio.KazooLib.Widgets;
using Peldevio.KazooLib.Views.Browse;
using CyreTro.Os;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Views.Search
{
    public class SearchView : IControl, ISearchView, ISearcher {
        private readonly AppTab iAppTab;
        private readonly IContainerControl iContainer;
        private IProxyMediaEndpoint iMediaEndpoint;
        private readonly MusicViewPersistence iPersistence;
        private readonly ISearchViewSessionFactory iSearchViewSessionFactory;
        private readonly DisposeHandler iDisposeHandler;

        private CreateSessionActionWidget iCreateSessionActionWidget;
        private IList<ISearchViewResults> iResults;
        private IList<ISearchViewResults> iLoadedResults;
        
        private ISearchViewSession iSearchViewSession;
        private IControl iLoader;

        /// <summary>
        /// Index into iResults of the category to open; int.MaxValue means no category with matches
        /// has reported yet.
        /// </summary>
        private int iLowestIndexFound;
        /// <summary>
        /// Name of the preferred category for the current search, compared against each result's
        /// Name.
        /// </summary>
        private string iOpenResult;

        public SearchView(
            AppTab aAppTab,
            IContainerControl aContainer,
            IProxyMediaEndpoint aMediaEndpoint,
            MusicViewPersistence aPersistence,
            ISearchViewSessionFactory aSearchViewSessionFactory)
        {
            iAppTab = aAppTab;
            iContainer = aContainer;
            iMediaEndpoint = aMediaEndpoint;
            iPersistence = aPersistence;
            iSearchViewSessionFactory = aSearchViewSessionFactory;
            iDisposeHandler = new DisposeHandler();
        }

        /// <summary>
        /// Starts from the persisted tab name; an artist tag forces "Artists" and a composer tag
        /// forces "Classical". Any other tag, including null, keeps the persisted name. For these
        /// interface-typed values, == is a reference comparison.
        /// </summary>
        public void Search(string aText, ITag aTag)
        {
            string defaultOpenTab = iPersistence.WatchableSettings.Value.SearchTabName;
            if (aTag == iAppTab.Network.TagManager.Audio.Artist)
            {
                defaultOpenTab = "Artists";
            }
            else if (aTag == iAppTab.Network.TagManager.Audio.Composer)
            {
                defaultOpenTab = "Classical";
            }

            Search(aText, aTag, defaultOpenTab);
        }

        public event EventHandler SearchStarted;

        /// <summary>
        /// Does nothing when there is no media endpoint. Otherwise the assertions require the
        /// endpoint to support search and the text to be non-null and contain something other than
        /// whitespace.
        /// </summary>
        private void Search(string aText, ITag aTag, string aOpenTab)
        {
            iDisposeHandler.WhenNotDisposed(() =>
            {
                if (iMediaEndpoint != null)
                {
                    Do.Assert(iMediaEndpoint.SupportsSearch());
                    Do.Assert(aText != null);
                    Do.Assert(aText.Trim() != string.Empty);

                    iOpenResult = aOpenTab;
                    
                    // Removes the previous search's widget, results, spinner and session before
                    // the new ones are built, so they do not pile up in the container.
                    DisposeControls();
                    // The widget's action raises SearchStarted and then reruns this same search
                    // with the captured text, tag and tab, again routed through
                    // iDisposeHandler.WhenNotDisposed.
                    iCreateSessionActionWidget = new CreateSessionActionWidget(
                        iAppTab, 
                        iMediaEndpoint, 
                        () => { 
                            iDisposeHandler.WhenNotDisposed(() => 
                            { 
                                if (SearchStarted != null)
                                {
                                    SearchStarted(this, EventArgs.Empty);
                                }
                                this.Search(aText, aTag, aOpenTab);
                            });
                        });
                    iCreateSessionActionWidget.SetServer(iMediaEndpoint);
                    iContainer.Add(iCreateSessionActionWidget);

                    iLoader = new SpinnerWidget(iAppTab.TabHandler, "spinner-lg", true);
                    iContainer.Add(iLoader);

                    // Reset for every search so the callback's comparisons start fresh.
                    iLowestIndexFound = int.MaxValue;

                    iLoadedResults = new List<ISearchViewResults>();
                    iSearchViewSession = iSearchViewSessionFactory.CreateSession(iContainer, iCreateSessionActionWidget);
                    // Runs once per category as it finishes. It tracks the preferred tab if it has
                    // matches, else the lowest-indexed category with matches, and hides the spinner
                    // after the last category reports.
                    Action<ISearchViewResults> callback = (ISearchViewResults aResult) =>
                    {
                        // Looks the result up in iResults, which is assigned only after the
                        // session's Search returns; a result missing from the list gives -1.
                        int index = iResults.IndexOf(aResult);

                        if (aResult.Count > 0)
                        {
                            // Once the preferred tab has been recorded, a lower index cannot
                            // displace it. Example with "Artists" preferred at index 2: index 0
                            // reports 4 matches, giving 0; Artists reports 7, giving 2 and showing
                            // it at once; index 1 then reports 2, but because index 2 holds the
                            // preferred name it stays 2.
                            if (index < iLowestIndexFound && (iLowestIndexFound == int.MaxValue || iResults[iLowestIndexFound].Name != iOpenResult))
                            {
                                iLowestIndexFound = index;
                            }
                            if (aResult.Name == iOpenResult)
                            {
                                iLowestIndexFound = index;
                                iResults[index].Show();
                            }
                        }
                        
                        // A result that reports twice counts once toward completion, although its
                        // match count is examined again on each report.
                        if (!iLoadedResults.Contains(aResult))
                        {
                            iLoadedResults.Add(aResult);
                            if (iLoadedResults.Count == iResults.Count)
                            {
                                iContainer.FindAndRemoveChild(iLoader);
                                iLoader = null;

                                // No category reported any matches.
                                if (iLowestIndexFound == int.MaxValue)
                                {
                                    iSearchViewSession.Hide();
                                    ShowNoResults();
                                }
                                else
                                {
                                    iSearchViewSession.Show();
                                    // Once everything has loaded, the preferred tab is shown if it
                                    // has matches, else the first category with matches; for
                                    // example, with counts 0, 3 and 5 it shows index 1.
                                    iResults[iLowestIndexFound].Show();
                                }
                            }
                        }
                    };
                    // The order of this list is the order the lowest-index choice follows.
                    iResults = iSearchViewSession.Search(aText, callback);

                    Show();
                }
            });
        }

        public string Id { get { return iContainer.Id; } }
        public void Show()
        {
            iContainer.Visible = true;
            if (iSearchViewSession != null)
            {
                iSearchViewSession.Show();
            }
        }
        public void Hide()
        {
            iContainer.Visible = false;
            if (iSearchViewSession != null)
            {
                iSearchViewSession.Hide();
            }
        }

        public void Refresh()
        {
           if (iSearchViewSession != null)
           {
               iSearchViewSession.Refresh();
           }
        }

        /// <summary>
        /// Each step checks for null, so this also runs before the first search. Results are
        /// disposed before their session, and the container is cleared last.
        /// </summary>
        private void DisposeControls()
        {
            if (iCreateSessionActionWidget != null)
            {
                iContainer.FindAndRemoveChild(iCreateSessionActionWidget);
                iCreateSessionActionWidget = null;
            }
            if (iResults != null)
            {
                foreach (ISearchViewResults result in iResults)
                {
                    result.Dispose();
                }
                iResults = null;
            }
            if (iLoadedResults != null)
            {
                iLoadedResults.Clear();
            }
            if (iLoader != null)
            {
                iContainer.FindAndRemoveChild(iLoader);
                iLoader = null;
            }
            if (iSearchViewSession != null)
            {
                iSearchViewSession.Dispose();
                iSearchViewSession = null;
            }
            iContainer.Clear();
        }

        private void ShowNoResults()
        {
            NoDataWidget widget = new NoDataWidget(iAppTab.TabHandler, "No results returned");
            iContainer.Add(widget);
        }

        /// <summary>
        /// The dispose handler is disposed before the controls that its WhenNotDisposed calls guard
        /// are torn down.
        /// </summary>
        public void Dispose()
        {
            iDisposeHandler.Dispose();
            DisposeControls();
        }
    }
}

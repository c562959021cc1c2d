/*
 * Tabbed browse view. It builds one BrowseTab for each entry in the endpoint profile's ListTags,
 * and all tabs share one ContentTabBrowser layered over a DialogBasedContentBrowser in the given
 * container. The tab strip goes into the shared subheader, placed after a logo for Tidal or Qobuz
 * endpoints. On construction it opens the tab whose name matches the saved BrowseTabName, or the
 * first tab if none matches. Selecting a tab saves its name back to persistence. Show and Hide
 * toggle the container, the tab strip and the dialog browser, and Dispose releases the browsers
 * and tabs and removes the added widgets from the subheader.
 */
using System.Collections.Generic;
using System.Linq;
using CyreTro.MediaEndpoint.Support;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Screens;
using Peldevio.KazooLib.Services;
using Peldevio.KazooLib.Widgets;
using Peldevio.KazooLib.Views.ContentItemView;

using CyreTro.Os.App;
using ohApp = CyreTro.Os.App;

namespace Peldevio.KazooLib.Views.Browse
{
    internal class BrowseViewTabbed : IBrowseView
    {
        private readonly AppTab iAppTab;
        private readonly ohApp.IContainerControl iContainer;
        private readonly ohApp.IProxyMediaEndpoint iMediaEndpoint;
        private readonly DialogBasedContentBrowser iContentBrowser;
        private readonly ContentTabBrowser iContentTabBrowser;

        private readonly MusicSubheaderWidget iSubHeaderWidget;

        private readonly IMediaEndpointProfile iEndpointProfile;

        private TabWidget iTabWidget;

        private ohApp.IImageControl iLogo;

        private BrowseTab[] iTabs;

        private CreateSessionActionWidget iCreateSessionActionWidget;
        private MusicViewPersistence iPersistence;

        public BrowseViewTabbed(AppTab aAppTab, ohApp.IContainerControl aContainer, MusicSubheaderWidget aSubHeaderWidget, ohApp.IProxyMediaEndpoint aMediaEndpoint, ohApp.IWatchable<IRoomController> aWatchableCurrentRoom, CreateSessionActionWidget aCreateSessionActionWidget,
                                   MusicViewPersistence aPersistence,
                                   ISearcher aSearcher, string aNoDataText, 
                                   ISplitViewContent aRightHandPane, IMediaEndpointProfile aEndpointProfile, bool aAlphamap, IPlaylistsController aPlaylists,
                                   IMediaEndpointFavouritesManager aFavouritesManager)
        {
            iAppTab = aAppTab;
            iContainer = aContainer;
            iMediaEndpoint = aMediaEndpoint;
            iSubHeaderWidget = aSubHeaderWidget;

            iCreateSessionActionWidget = aCreateSessionActionWidget;
            iPersistence = aPersistence;

            iEndpointProfile = aEndpointProfile;

            iContainer.AddClass("browse-view");

            iContentBrowser = new DialogBasedContentBrowser(aAppTab, iContainer, aSearcher, aWatchableCurrentRoom, aPlaylists, aFavouritesManager);
            iContentBrowser.SetServer(aMediaEndpoint);

            // This must exist before CreateWidgets runs, because each BrowseTab captures this tab
            // browser.
            iContentTabBrowser = new ContentTabBrowser(aAppTab, iContentBrowser, aMediaEndpoint, 
                                                       iContainer, aWatchableCurrentRoom, aPersistence, 
                                                       "Browse",
                                                       aNoDataText, aSearcher, 
                                                       aRightHandPane, aAlphamap, aPlaylists, aFavouritesManager, false);

            // The header's icon and view-change toggle are hidden, because the tab strip takes
            // their place in this view.
            InitialiseHeader();
            CreateWidgets();

            // With an empty ListTags, the fallback to iTabs[0] below would throw.
            ohApp.Do.Assert(iTabs.Length > 0);

            string browseTab = aPersistence.WatchableSettings.Value.BrowseTabName;

            // Default to preferred tab, if exists
            bool opened = false;
            // The first tab whose name matches wins, so duplicate names open only the earlier tab.
            foreach (BrowseTab tab in iTabs)
            {
                if (tab.Name == browseTab)
                {
                    opened = true;
                    tab.Open();
                    break;
                }
            }

            if (!opened)
            {
                // If preferred tab doesn't exist, just default to first tab
                // The tabs will handle saving the last opened tab name
                iTabs[0].Open();
            }
        }

        public void Show()
        {
            iContainer.Visible = true;

            iTabWidget.Show();

            iContentBrowser.Show();
        }

        public void Hide()
        {
            // The visible tab's scroll position is stored before hiding, so it can be restored
            // when the view is shown again.
            iContentTabBrowser.PreserveVisibleTabScrollPosition();
            iContainer.Visible = false;

            iTabWidget.Hide();

            iContentBrowser.Hide();
        }

        public void Refresh()
        {
            iContentTabBrowser.RefreshCurrentTab();
        }

        public void Dispose()
        {
            iContainer.Clear();

            iContentTabBrowser.Dispose();

            iContentBrowser.Dispose();

            foreach (BrowseTab tab in iTabs)
            {
                tab.Dispose();
            }
            iTabs = null;

            // The tab strip and the logo were added to the subheader, not to this container, so
            // clearing the container does not remove them.
            iSubHeaderWidget.Container.FindAndRemoveChild(iTabWidget);

            if (iLogo != null)
            {
                iSubHeaderWidget.Container.FindAndRemoveChild(iLogo);
                iLogo = null;
            }
        }

        private void InitialiseHeader()
        {
            iSubHeaderWidget.IconContainer.Visible = false;
            iSubHeaderWidget.ViewChangeVisible = false;
        }

        private void CreateWidgets()
        {
            // The tab widget must exist before CreateTabs, because each BrowseTab registers its
            // tab on it.
            iTabWidget = new TabWidget(iAppTab.TabHandler);
            iTabs = CreateTabs();

            // After tabs, endpoint shortcuts
            if (iMediaEndpoint.Id == TidalService.kServiceId)
            {
				// Inserting at index 0 puts the logo before the tab strip, which is appended
				// below. Any other endpoint gets no logo, and iLogo stays null for Dispose.
				iLogo = iAppTab.TabHandler.Handler.CreateImage("img/endpoints/tidal-icon.png").WithClass("tab-icon left");
                iSubHeaderWidget.Container.Insert(iLogo, 0);
            }
            else if (iMediaEndpoint.Id == QobuzService.kServiceId)
            {
				iLogo = iAppTab.TabHandler.Handler.CreateImage("img/endpoints/qobuz-icon.png").WithClass("tab-icon left");
                iSubHeaderWidget.Container.Insert(iLogo, 0);
            }

            iSubHeaderWidget.Container.Add(iTabWidget);
        }

        private BrowseTab[] CreateTabs()
        {
            List<BrowseTab> tabs = new List<BrowseTab>();

            // Tabs are created in the order that ListTags enumerates.
            foreach (KeyValuePair<string, ohApp.ITag> tagProfile in iEndpointProfile.ListTags)
            {
                tabs.Add(new BrowseTab(iAppTab, iTabWidget, iMediaEndpoint, iContentTabBrowser, tagProfile.Key,
                    delegate(string aTab)                                   
                    {   // tab selection
                        iPersistence.SetBrowseTab(aTab);
                    },
                    iCreateSessionActionWidget,
                    delegate(ohApp.IMediaEndpointSession aSession)
                    {   // create Snapshot provider
                        // Each foreach iteration has its own tagProfile variable, so each tab's
                        // provider uses the tag from its own entry.
                        return new Lib.ContentData.SnapshotProviderList(aSession, tagProfile.Value);
                    }
                ));
            }

            return tabs.ToArray();
        }
    }
}

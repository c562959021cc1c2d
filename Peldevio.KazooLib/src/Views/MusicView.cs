/*
 * Hosts the music pane for one app tab: a subheader with a queue button and a search box, above
 * two stacked containers, one for a browse view and one for a search view, with only one shown at
 * a time. SetServer installs a media endpoint and discards both views. It then shows a waiting
 * message, or rebuilds through MusicViewFactory the view that ToggleSearch selects. The search
 * textbox, the clear button and the public Search method all go through ToggleSearch, then search
 * on the new search view; they share iSearchActive and iCurrentSearchText. The tile flag, browse
 * tab and history go through MusicViewPersistence, including values taken from the location query
 * option.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.MediaEndpoint.Support;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;
using Peldevio.KazooLib.Views.Search;
using Peldevio.KazooLib.Views.Browse;
using Peldevio.KazooLib.Services;
using Peldevio.KazooLib.Views.ContentView;

using CyreTro.Runner.Framework;

namespace Peldevio.KazooLib.Views
{
    public class MusicView : SourceView, ISearcher
    {
        public MusicView(AppTab aAppTab, IWatchableJsonSettings<IMusicViewSettings> aWatchableSettings, IPlatformRunnerOptions aPlatformRunnerOptions, string aTopLevelCssClass, string aPlaceholder, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager, bool aIncludeIcon = false)
        {
            iAppTab = aAppTab;
            // The persistence wrapper goes to the subheader, the factory and every view the
            // factory builds, so all of them read and write the same settings.
            iPersistence = new MusicViewPersistence(aWatchableSettings);

            iDisposeHandler = new DisposeHandler();

            iPlaceholder = aPlaceholder;

            // Starts from RoomController.Empty rather than null, and SetRoom keeps it that way by
            // storing Empty in place of a null room.
            iWatchableRoom = new Watchable<IRoomController>(iAppTab.Network, "MusicView.Room", RoomController.Empty);

            // Setup container
            iCurrentSearchText = string.Empty;

            iContainer = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("full-height common-background");
            iContainer.Visible = false;

            var borderLayout = aAppTab.TabHandler.HandlerOhJ.CreateBorderLayout(new JBorderLayoutOptions{ TopHeight = "50px" });
            iContainerInner = borderLayout.WithClass(aTopLevelCssClass);

            iContainerBrowse = aAppTab.TabHandler.Handler.CreateContainer().WithClass("full-height");
            iContainerInner.Middle.Add(iContainerBrowse);

            iContainerSearch = aAppTab.TabHandler.Handler.CreateContainer().WithClass("full-height");
            iContainerInner.Middle.Add(iContainerSearch);
            // The browse container starts out shown, and ToggleSearch later flips the two
            // containers so that exactly one is visible.
            iContainerSearch.Visible = false;

            iContainerInner.Init();

            // Setup subheader
            iSubHeaderWidget = new MusicSubheaderWidget(iAppTab, iPersistence, aIncludeIcon);

            iContainerInner.Top.Add(iSubHeaderWidget);

            // Setup subheader search box
            iSearchTextbox = aAppTab.TabHandler.HandlerOhJ.CreateTextbox(new JTextboxOptions
            {
                BlurOnBodyClick = true,
                Confirm = false,
                Placeholder = aPlaceholder
            }).WithClass("view-search-textbox");

            // Does nothing until an endpoint is set. The clear icon follows the raw text, but
            // searching uses the trimmed text and runs only when it differs from the last one.
            // With no prior search, typing two spaces shows the icon but starts nothing. Going
            // from "abc" to "abc " is not a change.
            iSearchTextbox.ThrottledChange += (s, e) =>
            {
                if (iMediaEndpoint != null)
                {
                    iSearchClearLabel.Visible = iSearchTextbox.Text != string.Empty;

                    var newText = iSearchTextbox.Text.Trim();

                    if (newText != iCurrentSearchText)
                    {
                        iCurrentSearchText = newText;
                        // Non-empty text builds a fresh search view and sends the query, and empty
                        // text returns to the browse view.
                        if (iCurrentSearchText != string.Empty)
                        {
                            ToggleSearch(true);
                            iSearchView.Search(iCurrentSearchText, null);
                        }
                        else
                        {
                            ToggleSearch(false);
                        }
                    }
                }
            };

            var searchClear = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("common-link right header-widget-icon-container-disabled view-search-textbox-clear");

            iSearchClearLabel = aAppTab.TabHandler.Handler.CreateLabel(string.Empty).WithClass("header-widget-icon icon-Close");
            searchClear.Add(iSearchClearLabel);
            iSearchClearLabel.Visible = false;

            // Ignored when there is no endpoint or the box is already empty. Otherwise the stored
            // text is reset first, so if a throttled change event follows, its empty trimmed text
            // matches and nothing happens.
            searchClear.Vclick += (s, e) =>
            {
                if (iMediaEndpoint != null && iSearchTextbox.Text != string.Empty)
                {
                    iCurrentSearchText = string.Empty;
                    iSearchTextbox.Text = string.Empty;
                    ToggleSearch(false);
                    iSearchClearLabel.Visible = false;
                    iSearchTextbox.Focus();
                }
            };

            iQueueButtonWidget = new QueueButtonWidget(aAppTab, iContainer, aPlaylists, aFavouritesManager);

            // Add widgets to subheader
            iSearchBox = aAppTab.TabHandler.Handler.CreateContainer().WithClass("music-search-container");
            // Search starts disabled with a fallback placeholder. SetServer enables it and
            // restores aPlaceholder only for endpoints that support search.
            iSearchTextbox.Disabled = true;
            iSearchTextbox.Placeholder = "Search unavailable";
            iSubHeaderWidget.ToolBarContainer.Add(iQueueButtonWidget);
            iSearchBox.Add(searchClear);
            iSearchBox.Add(iSearchTextbox);
            iSubHeaderWidget.ToolBarContainer.Add(iSearchBox);

            iContainer.Add(iContainerInner);

            // iMediaEndpoint is still null at this point, and the widget gets the real endpoint
            // later through SetServer. Its callback applies the current endpoint again and is
            // guarded so it does nothing after Dispose.
            iCreateSessionActionWidget = new CreateSessionActionWidget(iAppTab,
                iMediaEndpoint,
                () => iDisposeHandler.WhenNotDisposed(() => SetServer(iMediaEndpoint)));
            iContainer.Add(iCreateSessionActionWidget);

            // Until SetServer supplies an endpoint, the browse area shows a waiting message.
            ShowNoMusic();

            iMusicViewFactory = new MusicViewFactory(iAppTab,
                iSubHeaderWidget,
                iWatchableRoom,
                iCreateSessionActionWidget,
                iPersistence,
                this,
                aPlaylists,
                aFavouritesManager);

            // Reacts to the location query option. A case-insensitive match on Albums, Artists,
            // Genres or Tracks selects that browse tab. The whole location is then split on
            // slashes into a browse history, where an escaped \/ keeps a slash inside one title.
            iBindingQueryOptions = new Binding<IQueryOptions>(aPlatformRunnerOptions.WatchableQueryOption, aQuery =>
                                                              {
                                                                  if (aQuery.Contains("location"))
                                                                  {
                                                                      var loc = aQuery["location"];

                                                                      if (loc.ToLower() == "Albums".ToLower())
                                                                      {
                                                                          iPersistence.SetBrowseTab("Albums");
                                                                      }
                                                                      else if (loc.ToLower() == "Artists".ToLower())
                                                                      {
                                                                          iPersistence.SetBrowseTab("Artists");
                                                                      }
                                                                      else if (loc.ToLower() == "Genres".ToLower())
                                                                      {
                                                                          iPersistence.SetBrowseTab("Genres");
                                                                      }
                                                                      else if (loc.ToLower() == "Tracks".ToLower())
                                                                      {
                                                                          iPersistence.SetBrowseTab("Tracks");
                                                                      }

                                                                      // Escaped slashes are held as %2f during the split
                                                                      // and restored afterwards, and empty segments are
                                                                      // dropped. For example, Artists/AC\/DC//Live gives
                                                                      // Artists, AC/DC and Live.
                                                                      loc = loc.Replace("\\/", "%2f");
                                                                      var titles = loc.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                                                                      titles = titles.Select(l => l.Replace("%2f", "/")).ToArray();

                                                                      var views = new List<IMediaView>();

                                                                      foreach (var title in titles)
                                                                      {
                                                                          // Each history entry is built from its title and the
                                                                          // same MediaDatum("0").
                                                                          views.Add(new ContentView.MediaView(new MediaDatum("0"), title));
                                                                      }

                                                                      // The history is saved whether or not the location
                                                                      // matched a tab name. A location of just Albums
                                                                      // gives a one-entry history.
                                                                      iPersistence.SetBrowserHistory(views);
                                                                  }
                                                              });
        }

        public void SetCredentialsWidget(IControl aControl)
        {
            iSubHeaderWidget.ToolBarContainer.Add(aControl);
        }

        /// <summary>
        /// Passes Show on only when the pane is hidden, and only to the active view, so the
        /// inactive view stays hidden.
        /// </summary>
        public override void Show()
        {
            if (!iContainer.Visible)
            {
                if (iMusicView != null && !iSearchActive)
                {
                    iMusicView.Show();
                }
                if (iSearchView != null && iSearchActive)
                {
                    iSearchView.Show();
                }

            }

            base.Show();
        }

        /// <summary>
        /// Works like Show in reverse: the active view is hidden only when the pane was visible
        /// before base.Hide runs.
        /// </summary>
        public override void Hide()
        {
            if (iContainer.Visible)
            {
                if (iMusicView != null && !iSearchActive)
                {
                    iMusicView.Hide();
                }
                if (iSearchView != null && iSearchActive)
                {
                    iSearchView.Hide();
                }
            }

            base.Hide();
        }

        /// <summary>
        /// Switches between browse and search. Turning search on always discards any existing
        /// search view and builds a new one, while the browse view is only hidden and kept. Turning
        /// it off discards the search view and builds the browse view only if it is missing. Both
        /// paths use iMediaEndpoint, so an endpoint must already be set.
        /// </summary>
        private void ToggleSearch(bool aActive)
        {
            iSearchActive = aActive;

            if (iSearchActive)
            {
                if (iSearchView != null)
                {
                    iSearchView.Hide();
                    iSearchView.Dispose();
                    iSearchView = null;
                }

                if (iMusicView != null)
                {
                    iMusicView.Hide();
                }

                // For the TuneIn service, the tile setting is saved and list view is forced during
                // search. iBVSet keeps the first saved value when searches start one after
                // another, so the forced false never overwrites it.
                if (iMediaEndpoint.Id == TuneInService.kServiceId)
                {
                    if (!iBVSet)
                    {
                    iBrowseViewSetting = iPersistence.WatchableSettings.Value.IsTileView;
                    iBVSet = true;
                    iPersistence.SetIsTileView(false);
                    }
                }

                iSearchView = iMusicViewFactory.CreateSearchView(iContainerSearch, iMediaEndpoint);
                iSearchView.Show();
            }
            else
            {
                if (iSearchView != null)
                {
                    iSearchView.Hide();
                    iSearchView.Dispose();
                    iSearchView = null;
                }

                if (iMusicView == null)
                {
                    // Built only when missing. SetServer discards the browse view, so this
                    // rebuilds it for the new endpoint.
                    iMusicView = iMusicViewFactory.CreateBrowseView(iContainerBrowse, iMediaEndpoint);

                }

                // Puts back the tile setting saved when the search began. Nothing is written when
                // no setting was saved.
                if (iBVSet)
                {
                    iPersistence.SetIsTileView(iBrowseViewSetting);
                    iBVSet = false;
                }

                iMusicView.Show();
            }

            // Container visibility follows aActive rather than the view objects, so exactly one
            // container shows.
            iContainerBrowse.Visible = !aActive;
            iContainerSearch.Visible = aActive;

            // Refresh reaches every view that exists, including a browse view that stays hidden
            // during a search.
            Refresh();
        }

        /// <summary>
        /// Entry point for ISearcher, which does nothing while the textbox is disabled.
        /// ToggleSearch must run before iSearchView.Search because it creates the view, and
        /// SearchStarted fires between the two calls.
        /// </summary>
        public void Search(string aSearchText, ITag aTag)
        {
            if (!iSearchTextbox.Disabled)
            {
                iSearchTextbox.Text = aSearchText;
                // Stored untrimmed. Search("abc ") stores "abc ", so a later change event whose
                // trimmed text is "abc" counts as new and searches again.
                iCurrentSearchText = aSearchText;
                iSearchClearLabel.Visible = iSearchTextbox.Text != string.Empty;
                ToggleSearch(true);

                if (SearchStarted != null)
                {
                    SearchStarted(this, EventArgs.Empty);
                }

                iSearchView.Search(aSearchText, aTag);
            }
        }

        /// <summary>
        /// Raised only from Search, after the search view exists and before the query is sent to
        /// it.
        /// </summary>
        public event EventHandler SearchStarted;

        public override void Refresh()
        {
            if (iMusicView != null)
            {
                iMusicView.Refresh();
            }

            if (iSearchView != null)
            {
                iSearchView.Refresh();
            }
        }

        /// <summary>
        /// The dispose handler goes first, so a pending create-session callback can no longer reach
        /// SetServer. The query binding is released next, so location changes stop writing
        /// settings.
        /// </summary>
        public override void Dispose()
        {
            iDisposeHandler.Dispose();

            iBindingQueryOptions.Dispose();

            // The queue button was added to the subheader toolbar in the constructor and is
            // detached here.
            iSubHeaderWidget.ToolBarContainer.FindAndRemoveChild(iQueueButtonWidget);

            if (iMusicView != null)
            {
                iMusicView.Hide();
                iMusicView.Dispose();
                iMusicView = null;
            }

            if (iSearchView != null)
            {
                iSearchView.Hide();
                iSearchView.Dispose();
                iSearchView = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// The watchable shared with the views never holds null, but the queue button receives
        /// aRoom exactly as given.
        /// </summary>
        public void SetRoom(IRoomController aRoom)
        {
            if (aRoom != null)
            {
                iWatchableRoom.Update(aRoom);
            }
            else
            {
                iWatchableRoom.Update(RoomController.Empty);
            }

            iQueueButtonWidget.SetRoom(aRoom);
        }

        /// <summary>
        /// Builds a small layout holding the waiting message inside the browse container and hides
        /// the subheader icons. The MusicViewMessage instance is not kept, and HideNoMusic removes
        /// the layout by clearing the whole browse container.
        /// </summary>
        private void ShowNoMusic()
        {
            var borderLayOut = iAppTab.TabHandler.HandlerOhJ.CreateBorderLayout(new JBorderLayoutOptions{ TopHeight = "10px" });
            var helper = borderLayOut.WithClass("view-media");
            helper.Middle.AddClass("full-height");
            helper.Init();

            iContainerBrowse.Add(helper);
            iContainerBrowse.Visible = true;
            iContainerSearch.Visible = false;

            new MusicViewMessage(iAppTab, helper, "Searching for music library...");

            helper.Visible = true;

            iSubHeaderWidget.IconContainer.Visible = false;
        }

        /// <summary>
        /// Clears the entire browse container, which removes the waiting message, and hides any
        /// error shown by the session widget.
        /// </summary>
        private void HideNoMusic()
        {
            iCreateSessionActionWidget.HideError();
            iContainerBrowse.Clear();
            iSubHeaderWidget.IconContainer.Visible = true;
        }

        /// <summary>
        /// Installs a media endpoint, or null for none. Both views are disposed without being
        /// hidden. With an endpoint, the last search text is put back. Search is active only when
        /// that text is non-empty and the endpoint supports search, and ToggleSearch then builds
        /// the matching view.
        /// </summary>
        public void SetServer(IProxyMediaEndpoint aMediaEndpoint)
        {
            this.iMediaEndpoint = aMediaEndpoint;

            iCreateSessionActionWidget.SetServer(aMediaEndpoint);

            if (iMusicView != null)
            {
                iMusicView.Dispose();
                iMusicView = null;
            }

            if (iSearchView != null)
            {
                iSearchView.Dispose();
                iSearchView = null;
            }

            if (aMediaEndpoint == null)
            {
                iSearchBox.Visible = false;
        
                ShowNoMusic();
            }
            else
            {
                var device = aMediaEndpoint.Device;

                iSearchBox.Visible = true;

                HideNoMusic();

                // The device's Udn is written to settings only when it differs, so selecting the
                // same server again publishes no new settings.
                if (device != null && iPersistence.WatchableSettings.Value.MediaServer != device.Udn)
                {
                    iPersistence.SetMediaServer(device.Udn);
                }

                iSearchTextbox.Text = iCurrentSearchText;
                iSearchActive = iSearchTextbox.Text != string.Empty;
                iSearchClearLabel.Visible = iSearchActive;

                if (aMediaEndpoint.SupportsSearch())
                {
                    iSearchTextbox.Disabled = false;
                    iSearchTextbox.Placeholder = iPlaceholder;
                }
                else
                {
                    // The box is emptied but iCurrentSearchText is kept, so a later endpoint that
                    // supports search puts that search back in the box and runs it again.
                    iSearchTextbox.Disabled = true;
                    iSearchTextbox.Text = string.Empty;
                    iSearchActive = false;
                    iSearchTextbox.Placeholder = "Search unavailable";
                }

                ToggleSearch(iSearchActive);

                // Sends the restored text to the search view that ToggleSearch has just built.
                if (iSearchActive && iCurrentSearchText.Length > 0)
                {
                    iSearchView.Search(iCurrentSearchText, null);
                }
            }
        }

        private readonly AppTab iAppTab;
        private readonly MusicViewPersistence iPersistence;
        private readonly DisposeHandler iDisposeHandler;
        private readonly Watchable<IRoomController> iWatchableRoom;
        private readonly JBorderLayout iContainerInner;
        private readonly IContainerControl iContainerBrowse;
        private readonly IContainerControl iSearchBox;
        private readonly IContainerControl iContainerSearch;
        private readonly MusicSubheaderWidget iSubHeaderWidget;
        private readonly QueueButtonWidget iQueueButtonWidget;
        private readonly JTextbox iSearchTextbox;
        private readonly ILabelControl iSearchClearLabel;
        private readonly Binding<IQueryOptions> iBindingQueryOptions;

        private readonly CreateSessionActionWidget iCreateSessionActionWidget;
        private readonly MusicViewFactory iMusicViewFactory;

        /// <summary>
        /// Built on demand by ToggleSearch, and null after SetServer or Dispose.
        /// </summary>
        private IBrowseView iMusicView;
        /// <summary>
        /// Rebuilt each time search is turned on, and null whenever search is inactive.
        /// </summary>
        private ISearchView iSearchView;

        private IProxyMediaEndpoint iMediaEndpoint;
        private readonly String iPlaceholder;
        private bool iSearchActive;
        /// <summary>
        /// The last search text acted on: trimmed when it comes from typing, and as given when it
        /// comes from Search.
        /// </summary>
        private String iCurrentSearchText;
        /// <summary>
        /// The tile setting saved when a TuneIn search began, which matters only while iBVSet is
        /// true.
        /// </summary>
        private bool iBrowseViewSetting;
        private bool iBVSet;
    }

    /// <summary>
    /// Builds the browse and search views for an endpoint. The endpoint's type and capabilities
    /// decide the view classes, the empty-result text and whether play is offered.
    /// </summary>
    internal class MusicViewFactory
    {
        public MusicViewFactory(AppTab aAppTab, MusicSubheaderWidget aSubHeaderWidget, IWatchable<IRoomController> aWatchableRoom, CreateSessionActionWidget aCreateSessionActionWidget, MusicViewPersistence aPersistence, ISearcher aSearcher, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager)
        {
            iAppTab = aAppTab;
            iSubHeaderWidget = aSubHeaderWidget;
            iWatchableRoom = aWatchableRoom;
            iCreateSessionActionWidget = aCreateSessionActionWidget;
            iPersistence = aPersistence;
            iSearcher = aSearcher;
            iPlaylists = aPlaylists;
            iFavouritesManager = aFavouritesManager;

            iProfileFactory = new MediaEndpointProfileFactory(iAppTab.Network.TagManager, new MediaEndpointProfileLocalisation());
        }

        public IBrowseView CreateBrowseView(IContainerControl aContainer, IProxyMediaEndpoint aMediaEndpoint)
        {
            // Endpoints that support listing get a tabbed browse view, and all others fall back to
            // the content-directory view at the end.
            if (aMediaEndpoint.SupportsList())
            {
                var emptyMessage = "No results returned<br><br>Have you added your music to your media server?";
                bool showPlay = true;
                // The streaming check comes first, so an endpoint matching both types gets the
                // streaming wording. Both special types turn play off.
                if (aMediaEndpoint is IStreamingServiceMediaEndpoint)
                {
                    emptyMessage = "No results returned";
                    showPlay = false;
                }
                else if (aMediaEndpoint is telreRen.PlaylistsMediaEndpoint)
                {
                    emptyMessage = "You don't have any playlists<br><br>To add a playlist click save in the Playlist dialog";
                    showPlay = false;
                }

                // Only streaming-service endpoints get the tabbed split content. Every other
                // listing endpoint, playlists included, uses the music browser content.
                ISplitViewContent splitView;

                if (aMediaEndpoint is IStreamingServiceMediaEndpoint)
                {
                    splitView = new TabbedBrowserSplitViewContent(iAppTab, aMediaEndpoint, iSearcher, iWatchableRoom, iPersistence, iPlaylists, aContainer, iFavouritesManager);
                }
                else
                {
                    splitView = new MusicBrowserSplitViewContent(iAppTab, aMediaEndpoint, iSearcher, iWatchableRoom, iPersistence, iPlaylists, aContainer, iFavouritesManager);
                }

                return new BrowseViewTabbed(iAppTab, aContainer, iSubHeaderWidget, aMediaEndpoint, iWatchableRoom, iCreateSessionActionWidget, iPersistence, iSearcher, 
                                            emptyMessage, splitView, iProfileFactory.Create(aMediaEndpoint), showPlay, iPlaylists, iFavouritesManager);
            }

            return new BrowseViewContentDirectory(iAppTab, aContainer, iSubHeaderWidget, aMediaEndpoint, iWatchableRoom, iPersistence, iSearcher, iPlaylists, iFavouritesManager);
        }

        /// <summary>
        /// The empty-result text and play flag follow the browse rules, except that the TuneIn
        /// service id also counts as streaming and playlists get no special text. The listing
        /// capability picks the session factory, and each call creates a new profile.
        /// </summary>
        public ISearchView CreateSearchView(IContainerControl aContainer, IProxyMediaEndpoint aMediaEndpoint)
        {
            var emptyMessage = "No results returned<br><br>Have you added your music to your media server?";
            bool showPlay = true;
            if (aMediaEndpoint is IStreamingServiceMediaEndpoint || aMediaEndpoint.Id == TuneInService.kServiceId)
            {
                emptyMessage = "No results returned";
                showPlay = false;
            }

            var profile = iProfileFactory.Create(aMediaEndpoint);

            ISearchViewSessionFactory sessionFactory;

            if (aMediaEndpoint.SupportsList())
            {
                sessionFactory = new SearchViewSessionFactoryTabs(iAppTab, iSubHeaderWidget, aMediaEndpoint, iWatchableRoom, iPersistence, iSearcher, 
                                                              emptyMessage, showPlay, iPlaylists, iFavouritesManager, profile);
            }
            else
            {
                sessionFactory = new SearchViewSessionFactoryContentDirectory(iAppTab, iSubHeaderWidget, aMediaEndpoint, iWatchableRoom, iPersistence, iSearcher, 
                                                              emptyMessage, iPlaylists, iFavouritesManager, profile);
            }

            return new SearchView(iAppTab, aContainer, aMediaEndpoint, iPersistence, sessionFactory);
        }

        private readonly AppTab iAppTab;
        private readonly MusicSubheaderWidget iSubHeaderWidget;
        private readonly IWatchable<IRoomController> iWatchableRoom;
        private readonly CreateSessionActionWidget iCreateSessionActionWidget;
        private readonly MusicViewPersistence iPersistence;
        private readonly ISearcher iSearcher;
        private readonly IPlaylistsController iPlaylists;
        private readonly IMediaEndpointFavouritesManager iFavouritesManager;
        private readonly MediaEndpointProfileFactory iProfileFactory;
    }

    class MusicViewMessage
    {
        /// <summary>
        /// Adds a no-data widget showing the message to the middle area of the given layout.
        /// </summary>
        public MusicViewMessage(AppTab aAppTab, JBorderLayout aContainer, string aMessage)
        {
            iAppTab = aAppTab;
            iContainer = aContainer;

            iContainer.Middle.Add(new NoDataWidget(iAppTab.TabHandler, aMessage));
        }

        /// <summary>
        /// Clears the whole middle area, not just the widget this instance added.
        /// </summary>
        public void Dispose()
        {
            iContainer.Middle.Clear();
        }

        private readonly AppTab iAppTab;
        private readonly JBorderLayout iContainer;
    }
}

/*
 * Chooses between a single browse view and a tabbed one for a media datum. Data with fewer than
 * two type tags, or whose second tag is Album, Artist or Playlist, go straight to the inner
 * MusicBrowserSplitViewContent. Otherwise a tab view is returned at once and filled later: the
 * datum is browsed, every child is read, and each child becomes one tab whose content the inner
 * content builds, with the chosen tab name kept in MusicViewPersistence.
 */
using System;
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;
using System.Linq;

namespace Peldevio.KazooLib.Views.ContentView
{
    internal class TabbedBrowserSplitViewContent : ISplitViewContent
    {
        private readonly AppTab iAppTab;
        private readonly MusicBrowserSplitViewContent iInnerContent;
        private readonly MusicViewPersistence iPersistence;

        public TabbedBrowserSplitViewContent(AppTab aAppTab, IProxyMediaEndpoint aProxyMediaEndpoint, ISearcher aSearcher, IWatchable<IRoomController> aWatchableCurrentRoom, MusicViewPersistence aPersistence, IPlaylistsController aPlaylists, IContainerControl aToastContainer, IMediaEndpointFavouritesManager aFavouritesManager)
        {
            iAppTab = aAppTab;
            iPersistence = aPersistence;
            iInnerContent = new MusicBrowserSplitViewContent(aAppTab, aProxyMediaEndpoint, aSearcher, aWatchableCurrentRoom, aPersistence, aPlaylists, aToastContainer, aFavouritesManager);
        }

        public ViewHolder CreateView(IMediaDatum aMediaDatum, IMediaEndpointSession aSession, IContentBrowser aBrowser, ITag aParentTag, string aSettingsKey, System.Threading.CancellationToken aCancellationToken, Action<IMediaDatum> aShowMetadata, bool aResetView, string aNoDataText)
        {
            // Example: a datum typed only as a container has one tag, so it gets an ordinary view
            // with a hint from ContentTypeHint.
            if (aMediaDatum.Type.Count() < 2)
            {
                return iInnerContent.CreateView(aMediaDatum, aSession, aBrowser, ContentTypeHint(aMediaDatum), aSettingsKey, aCancellationToken, aShowMetadata, aResetView, aNoDataText);
            }

            // Picks the second type tag; the check above guarantees at least two exist.
            var secondTypeTag = aMediaDatum.Type.Skip(1).Take(1).Single();

            if (secondTypeTag == iAppTab.Network.TagManager.Audio.Album
                || secondTypeTag == iAppTab.Network.TagManager.Audio.Artist
                || secondTypeTag == iAppTab.Network.TagManager.Playlist.Playlist)
            {
                return iInnerContent.CreateView(aMediaDatum, aSession, aBrowser, ContentTypeHint(aMediaDatum), aSettingsKey, aCancellationToken, aShowMetadata, aResetView, aNoDataText);
            }

            var guid = Guid.NewGuid().ToString();
            Console.WriteLine("Create View: " + guid);

            var tabView = new SplitRightTabView(iAppTab);

            // Clearing the stored tab name means no tab matches, unless a tab's title is itself
            // empty, so the first tab is selected below.
            if (aResetView)
            {
                iPersistence.SetBrowseSplitViewTab(String.Empty);
            }

            // Tabs are added only after the browse and read callbacks run, so the view returned
            // below starts empty. Both callbacks stop when the token is cancelled, so a superseded
            // view gets no tabs.
            aSession.Browse(aMediaDatum, () =>
            {
                Console.WriteLine("Browse View: " + guid + ", " + aCancellationToken.IsCancellationRequested);

                if (aCancellationToken.IsCancellationRequested)
                {
                    return;
                }

                aSession.Snapshot.Read(0, aSession.Snapshot.Total, (aFragment) =>
                {
                    if (aCancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    string selectedTabName = iPersistence.WatchableSettings.Value.BrowseSplitViewTabName;

                    bool foundTab = false;

                    foreach (IMediaDatum datum in aFragment.Data)
                    {
                        string tabName = datum[iAppTab.Network.TagManager.Container.Title].Value;
                        // Each tab gets its own settings key; for key "music" and tab "Albums" it
                        // is "music.Albums".
                        string tabSettingsKey = String.Format("{0}.{1}", aSettingsKey, tabName);

                        Action<string> tabSelected = (aTab) =>
                        {
                            iPersistence.SetBrowseSplitViewTab(aTab);
                        };

                        bool selected = (selectedTabName == tabName);

                        string artwork = (aMediaDatum[iAppTab.Network.TagManager.Container.Artwork] != null ? aMediaDatum[iAppTab.Network.TagManager.Container.Artwork].Value : String.Empty);

                        // The tab's datum keeps the child's id and type but carries the parent's
                        // title and, when present and non-empty, the parent's artwork.
                        MediaDatum viewDatum = new MediaDatum(datum.Id, datum.Type.ToArray());
                        viewDatum.Add(iAppTab.Network.TagManager.Container.Title, aMediaDatum[iAppTab.Network.TagManager.Container.Title].Value);

                        if (!String.IsNullOrEmpty(artwork))
                        {
                            viewDatum.Add(iAppTab.Network.TagManager.Container.Artwork, artwork);
                        }

                        // On reset every tab's saved scroll position goes back to 0 here, which is
                        // why each tab's own view is created with reset false.
                        if (aResetView)
                        {
                            iPersistence.SetScrollPosition(tabSettingsKey, 0);
                        }

                        // The factory builds the tab's content through the inner content with a
                        // hint from the child datum, and tabSelected stores the tab name it
                        // receives when a tab is picked.
                        tabView.AddTab(tabName, () =>
                        {
                            return iInnerContent.CreateView(viewDatum, aSession, aBrowser, ContentTypeHint(datum), tabSettingsKey, aCancellationToken, aShowMetadata, false, aNoDataText);
                        }, selected, tabSelected);

                        foundTab |= selected;
                    }

                    // When no tab name matched the stored one, the first tab is selected.
                    if (!foundTab)
                    {
                        tabView.SelectFirst();
                    }
                });
            });

            return new ViewHolder(tabView);
        }

        /// <summary>
        /// Hint precedence is Artist, then Album, then Playlist, else Track; a datum typed with
        /// both Album and Artist yields Artist.
        /// </summary>
        private ITag ContentTypeHint(IMediaDatum aMediaDatum)
        {
            if (aMediaDatum.Type.Contains(iAppTab.Network.TagManager.Audio.Artist))
            {
                return iAppTab.Network.TagManager.Audio.Artist;
            }
            else if (aMediaDatum.Type.Contains(iAppTab.Network.TagManager.Audio.Album))
            {
                return iAppTab.Network.TagManager.Audio.Album;
            }
            else if (aMediaDatum.Type.Contains(iAppTab.Network.TagManager.Playlist.Playlist))
            {
                return iAppTab.Network.TagManager.Playlist.Playlist;
            }
            else
            {
                return iAppTab.Network.TagManager.Audio.Track;
            }
        }
    }
}

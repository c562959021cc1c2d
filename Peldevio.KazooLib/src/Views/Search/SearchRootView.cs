/*
 * Holds one child view per search category key inside a single container and shows or hides those
 * views by key. A caller sets IsTileView first, then calls CreateContainer for each key. Each new
 * view starts hidden, and its click is forwarded to the caller's action with that key. ShowTab and
 * HideTab then toggle the visibility of an existing key, so CreateContainer must have run for that
 * key first.
 */
using System;
using System.Collections.Generic;
using Peldevio.KazooLib.Lib;
using CyreTro.Org;
using CyreTro.Os.App;
using Peldevio.KazooLib.Views.ContentItemView;

namespace Peldevio.KazooLib.Views.Search
{
    public class SearchRootView : IControl
    {
        private IContainerControl iContainer;
        private AppTab iAppTab;
        /// <summary>
        /// Maps each category key to the view CreateContainer made for it. A repeated key replaces
        /// the entry here, but the earlier view stays added to iContainer.
        /// </summary>
        private Dictionary<string, IViewControl> iViews;
        /// <summary>
        /// Read only by CreateContainer, so it decides which kind of view is built from then on;
        /// views already created keep their type.
        /// </summary>
        private bool iIsTileView;
        private IWatchable<IRoomController> iWatchableCurrentRoom;
        private IProxyMediaEndpoint iMediaEndpoint;
        private ContentBrowser iContentBrowser;
        private readonly IListSelectionManager iSelectionManager;
        private readonly IPlaylistsController iPlaylists;
        private readonly IMediaEndpointFavouritesManager iFavouritesManager;
        private readonly JScroller iParentScroller;

        public SearchRootView(
            AppTab aAppTab,
            IWatchable<IRoomController> aWatchableCurrentRoom,
            ContentBrowser aContentBrowser,
            IProxyMediaEndpoint aMediaEndpoint,
            IListSelectionManager aSelectionManager,
            IPlaylistsController aPlaylists,
            IMediaEndpointFavouritesManager aFavouritesManager,
            JScroller aParentScroller)
        {
           iAppTab = aAppTab;
           iContainer = iAppTab.TabHandler.Handler.CreateContainer().WithClass("view-search-root");
           iViews = new Dictionary<string, IViewControl>();

           iWatchableCurrentRoom = aWatchableCurrentRoom;
           iContentBrowser = aContentBrowser;
           iMediaEndpoint = aMediaEndpoint;
           IsTileView = true;
           iSelectionManager = aSelectionManager;
           iPlaylists = aPlaylists;
           iFavouritesManager = aFavouritesManager;
           iParentScroller = aParentScroller;

        }

        /// <summary>
        /// Write-only. It switches the container's CSS classes between the tile layout and the full
        /// alternating list layout, and records the choice for later CreateContainer calls. The two
        /// list classes are passed as one space-separated string.
        /// </summary>
        public bool IsTileView
        {
            set
            {
                iIsTileView = value;
                if (!value)
                {
                    iContainer.AddClass("view-list-full view-list-alternating");
                    iContainer.RemoveClass("view-tile-container");
                }
                else
                {
                    iContainer.RemoveClass("view-list-full view-list-alternating");
                    iContainer.AddClass("view-tile-container");   
                }
            }
        }

        /// <summary>
        /// Builds a list view when tile mode is off, otherwise a tile view with its last argument
        /// null. It registers the view under aKey, hides it and appends it to the container.
        /// HideTab looks the key up in iViews, so the registration must come before the hide.
        /// </summary>
        public IViewControl CreateContainer(string aKey, Action<string> aAction)
        {
            IViewControl control;
            if (!iIsTileView)
            {
                control = new ListItemMediaView(
                    iAppTab,
                    true,
                    aKey,
                    iSelectionManager,
                    iPlaylists,
                    iMediaEndpoint);
            }
            else
            {
                control =  new TileItemMediaView(
                    iAppTab,
                    iWatchableCurrentRoom,
                    iContentBrowser,
                    iMediaEndpoint,
                    aKey,
                    iSelectionManager,
                    iPlaylists,
                    iFavouritesManager,
                    iParentScroller,
                    null);
            }
            // The event arguments are ignored; the handler reports only the key this view was
            // created for.
            control.Clicked += (object s, IndexedMediaDatumEventArgs e) => 
            {
                aAction(aKey);
            };
            iViews[aKey] = control;
            HideTab(aKey);
            iContainer.Add(control);
            return control;
        }

        public void Show()
        {
        }

        public void Hide()
        {
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a key that CreateContainer has
        /// not registered; HideTab behaves the same way.
        /// </summary>
        public void ShowTab(string aKey)
        {
            iViews[aKey].Container.Visible = true;
        }

        public void HideTab(string aKey)
        {
            iViews[aKey].Container.Visible = false;
        }

        public IContainerControl Container { get { return iContainer; } }

        public string Id { get { return iContainer.Id; } }

        public void Dispose()
        {
            iContainer.Dispose();
        }
    }
}

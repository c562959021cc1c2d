/*
 * Supplies tile views for a dynamic media list, one TileItemMediaView per slot with no wrapping
 * container. Every tile shares the constructor's room watcher, endpoint, selection manager,
 * playlists, favourites manager, scroller and metadata callback. Clicking a tile whose content has
 * any Type entry sends the content browser to it under the parent tag.
 */
using System;
using System.Linq;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views.ContentItemView;
using CyreTro.Org;
using CyreTro.Os.App;


namespace Peldevio.KazooLib.Views.ControlProviders
{
    class DatumTileControlProvider : IDynamicListControlProvider<TileItemMediaView, IMediaDatum>
    {
        private readonly IPlaylistsController iPlaylists;
        private readonly AppTab iAppTab;
        private readonly ContentBrowser iBrowser;
        private readonly IWatchable<IRoomController> iWatchableCurrentRoom;
        private readonly IProxyMediaEndpoint iMediaEndpoint;
        private readonly IListSelectionManager iSelectionManager;
        private readonly IMediaEndpointFavouritesManager iFavouritesManager;
        private readonly ITag iParentTag;
        private readonly Action<IMediaDatum> iShowMetadata;
        private readonly JScroller iParentScroller;

        public DatumTileControlProvider(AppTab aAppTab, IWatchable<IRoomController> aWatchableCurrentRoom, ContentBrowser aBrowser,
            IProxyMediaEndpoint aMediaEndpoint, IListSelectionManager aSelectionManager, IPlaylistsController aPlaylists,
            IMediaEndpointFavouritesManager aFavouritesManager, JScroller aParentScroller, Action<IMediaDatum> aShowMetadata,
            ITag aParentTag = null)
        {
            iAppTab = aAppTab;
            iWatchableCurrentRoom = aWatchableCurrentRoom;
            iBrowser = aBrowser;
            iMediaEndpoint = aMediaEndpoint;
            iParentTag = aParentTag;
            iSelectionManager = aSelectionManager;
            iPlaylists = aPlaylists;
            iFavouritesManager = aFavouritesManager;
            iShowMetadata = aShowMetadata;
            iParentScroller = aParentScroller;
        }

        public TileItemMediaView CreateBlankItem(int aRingIndex)
        {
            var navwidget = new TileItemMediaView(iAppTab, iWatchableCurrentRoom, iMediaEndpoint,
                iSelectionManager, iPlaylists, iFavouritesManager, iParentScroller, iShowMetadata);
            // The handler captures navwidget and reads its Content at click time, so the target
            // follows the latest UpdateItem call, and a datum with an empty Type does nothing.
            navwidget.Clicked += (s, e) =>
            {
                if (navwidget.Content.Type.Count() > 0)
                {
                    iBrowser.NavigateToMedia(navwidget.Content, iParentTag, 0);
                }
            };
            return navwidget;
        }

        public IControl GetRootControl(TileItemMediaView aControl)
        {
            // The tile is its own root control, so no extra container sits between it and the
            // list.
            return aControl;
        }

        public void UpdateItem(TileItemMediaView aItem, int aIndex, IMediaDatum aValue)
        {
            // Content is set first, then Index, so the tile carries both for the row it now shows.
            aItem.SetContent(aValue);
            aItem.Index = aIndex;
        }

        public void DestroyItem(TileItemMediaView aControl)
        {
            // Disposing the tile also disposes the root control, since they are the same object.
            aControl.Dispose();
        }

        public int Height
        {
            get
            {
                // NOTE Albums are tall
                return 250;
            }
        }
    }
}

/*
 * Supplies rows for a dynamic media list where each row can show either a track or a navigable
 * item. CreateBlankItem puts both widgets into one container with both hidden, and UpdateItem
 * later shows whichever suits the datum, so one blank slot can hold any kind of entry. Clicking
 * the navigable widget asks the content browser to open its content under the parent tag.
 */
using System;
using System.Linq;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views.ContentItemView;
using CyreTro.Org;
using CyreTro.Os.App;
using Peldevio.KazooLib.Views.MediaView.ContentView;

namespace Peldevio.KazooLib.Views.ControlProviders
{
    class DatumListItemControlProvider : IDynamicListControlProvider<DatumListWidget, IMediaDatum>
    {
        private readonly IMediaEndpointFavouritesManager iFavouritesManager;
        private readonly bool iIncludeTrackDetails;
        private readonly bool iIncludeTrackNumber;
        private readonly bool iIncludePreview;
        private readonly ISearcher iSearcher;
        private readonly TabHandlers iHandlers;
        private readonly AppTab iAppTab;
        private readonly IProxyMediaEndpoint iProxyMediaEndpoint;
        private readonly JScroller iParentScroller;
        private IContentBrowser iBrowser;

        private IWatchable<IRoomController> iWatchableCurrentRoom;
        private ITag iParentTag;
        private IMediaDatum iParentMediaDatum;
        private IListSelectionManager iSelectionManager;
        private readonly Action<IMediaDatum> iShowMetadata;
        private readonly IPlaylistsController iPlaylists;

        public DatumListItemControlProvider(AppTab aAppTab, IWatchable<IRoomController> aWatchableCurrentRoom, bool aIncludeTrackDetails,
            bool aIncludeTrackNumber, bool aIncludePreview, IContentBrowser aBrowser, ISearcher aSearcher,
            IProxyMediaEndpoint aProxyMediaEndpoint, Action<IMediaDatum> aShowMetadata, IListSelectionManager aSelectionManager, IPlaylistsController aPlaylists,
            IMediaEndpointFavouritesManager aFavouritesManager, JScroller aParentScroller, ITag aParentTag = null, IMediaDatum aParentMediaDatum = null)
        {
            iBrowser = aBrowser;
            iAppTab = aAppTab;
            iHandlers = aAppTab.TabHandler;
            iSearcher = aSearcher;
            iProxyMediaEndpoint = aProxyMediaEndpoint;
            iShowMetadata = aShowMetadata;
            iFavouritesManager = aFavouritesManager;
            iParentScroller = aParentScroller;
            iIncludeTrackNumber = aIncludeTrackNumber;
            iIncludeTrackDetails = aIncludeTrackDetails;
            iIncludePreview = aIncludePreview;
            iWatchableCurrentRoom = aWatchableCurrentRoom;
            iParentTag = aParentTag;
            iParentMediaDatum = aParentMediaDatum;
            iSelectionManager = aSelectionManager;
            iPlaylists = aPlaylists;
        }

        public DatumListWidget CreateBlankItem(int aRingIndex)
        {
            // The track widget gets every display option and shared service given to the
            // constructor, so all rows from this provider share one selection manager, playlist
            // controller and scroller.
            var t = new TrackWidget(iAppTab, iProxyMediaEndpoint, iWatchableCurrentRoom, iIncludeTrackDetails,
                iIncludeTrackNumber, iIncludePreview, iParentTag, iParentMediaDatum, iSearcher,
                iSelectionManager, iPlaylists, iFavouritesManager, iParentScroller, iShowMetadata);

            var navwidget = new ListItemMediaView(
                iAppTab, iIncludePreview, iSelectionManager, iPlaylists, iProxyMediaEndpoint);
            // The handler reads navwidget.Content when the click happens, not when the slot is
            // built, so the target follows the latest UpdateItem.
            navwidget.Clicked += (s, e) =>
            {
                // Only a datum with at least one Type entry leads anywhere; with an empty Type the
                // click is ignored.
                if (navwidget.Content.Type.Count() > 0)
                {
                    iBrowser.NavigateToMedia(navwidget.Content, iParentTag, 0);
                }
            };
            // Both widgets start hidden, so an unfilled slot shows nothing until UpdateItem picks
            // one.
            t.Container.Visible = false;
            navwidget.Container.Visible = false;

            var container = iHandlers.Handler.CreateContainer();
            container.Add(t);
            container.Add(navwidget);
            return new DatumListWidget(t, navwidget, container);
        }

        public IControl GetRootControl(DatumListWidget aControl)
        {
            return aControl.RootContainer;
        }

        public void UpdateItem(DatumListWidget aItem, int aIndex, IMediaDatum aValue)
        {
            // A datum with any Type entry counts as navigable, matching the test in the click
            // handler. Example: a datum whose Type is empty fills the track widget and hides the
            // nav widget.
            var isNav = aValue.Type.Any();
            if (isNav)
            {
                // The nav widget gets the index through SetContent, while the track branch stores
                // it on the DatumListWidget instead.
                aItem.NavItem.SetContent(aIndex, aValue);
                // Each branch sets both visibilities because a slot may switch kinds between
                // updates; setting only one could leave both widgets showing.
                aItem.TrackWidget.Container.Visible = false;
                aItem.NavItem.Container.Visible = true;
            }
            else
            {
                aItem.TrackWidget.SetValue(aValue);
                aItem.NavItem.Container.Visible = false;
                aItem.TrackWidget.Container.Visible = true;
                aItem.Index = aIndex;
            }
        }

        public void DestroyItem(DatumListWidget aControl)
        {
            // Each slot owns one widget of each kind, so both are disposed whichever was visible.
            aControl.TrackWidget.Dispose();
            aControl.NavItem.Dispose();
        }

        public int Height
        {
            get
            {
                // Rows with a preview are taller: 70 instead of 49.
                if (iIncludePreview)
                {
                    return 70;
                }
                else
                {
                    return 49;
                }
            }
        }
    }
}

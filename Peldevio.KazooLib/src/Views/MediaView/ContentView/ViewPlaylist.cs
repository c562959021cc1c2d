/*
 * Track container view for a playlist: it supplies the header text hooks, taking the title from
 * the Playlist Title tag and the description from the PlaylistTitle tag, and leaves the subtitle
 * unset.
 */
using System;
using Peldevio.KazooLib.Lib;
using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views.MediaView.ContentView
{
    public class ViewPlaylist : ViewTracksContainer
    {
        /// <summary>
        /// Passes 185 to the base as the header image size; every other argument goes through
        /// unchanged.
        /// </summary>
        public ViewPlaylist(AppTab aAppTab, IContentBrowser aBrowser, IMediaDatum aMediaDatum, Peldevio.KazooLib.Views.ContentView.ISnapshotProvider<IMediaDatum> aContentData, IWatchable<IRoomController> aWatchableCurrentRoom, ITag aParentTag, IMediaDatum aParentMediaDatum, int aScrollPosition, IProxyMediaEndpoint aMediaEndpoint, Action<int> aScrollPositionChanged, ISearcher aSearcher, Action<IMediaDatum> aShowMetadata, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager)
            : base(aAppTab, aBrowser, aMediaDatum, aContentData, aWatchableCurrentRoom, aParentTag, aParentMediaDatum, aScrollPosition, aMediaEndpoint, aScrollPositionChanged, aSearcher, 185, aShowMetadata, aPlaylists, aFavouritesManager)
        {

        }

        protected override void SetTitle()
        {
            // Both the tag and its value must be non-null; otherwise the header title is left as
            // it was.
            if (iMediaDatum[iAppTab.Network.TagManager.Playlist.Title] != null && iMediaDatum[iAppTab.Network.TagManager.Playlist.Title].Value != null)
            {
                iHeader.Title = iMediaDatum[iAppTab.Network.TagManager.Playlist.Title].Value;
            }
        }

        /// <summary>
        /// Empty, so this view never sets the header's subtitle.
        /// </summary>
        protected override void SetSubTitle()
        {

        }
        protected override void SetDescription()
        {
            if (iMediaDatum[iAppTab.Network.TagManager.Playlist.PlaylistTitle] != null && iMediaDatum[iAppTab.Network.TagManager.Playlist.PlaylistTitle].Value != null)
            {
                iHeader.Description = iMediaDatum[iAppTab.Network.TagManager.Playlist.PlaylistTitle].Value;
            }
        }
    }
}

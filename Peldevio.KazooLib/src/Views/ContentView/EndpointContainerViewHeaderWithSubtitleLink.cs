/*
 * A container view header whose subheader is a clickable link: the base class receives every
 * shared argument, and CreateSubheader builds the link and stores a setter in iSetSubTitle so that
 * later subtitle values update the link text.
 */
using System;
using Peldevio.KazooLib.Lib;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Views.ContentItemView;

namespace Peldevio.KazooLib.Views.ContentView
{
    public class EndpointContainerViewHeaderWithSubtitleLink : EndpointContainerViewHeader
    {
        private readonly ISearcher iSearcher;
        private readonly ITag iTag;

        public EndpointContainerViewHeaderWithSubtitleLink(AppTab aAppTab, IWatchable<IRoomController> aWatchableCurrentRoom, IProxyMediaEndpoint aProxyMediaEndpoint, IMediaDatum aMediaDatum, uint aImageSize, ISearcher aSearcher, ITag aTag, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager, JScroller aParentScroller, Action<IMediaDatum> aShowMetadata)
            : base(aAppTab, aWatchableCurrentRoom, aProxyMediaEndpoint, aMediaDatum, aImageSize, aPlaylists, aFavouritesManager, aParentScroller, aShowMetadata)
        {
            iSearcher = aSearcher;
            iTag = aTag;
        }

        protected override IControl CreateSubheader()
        {
            var link = new ContentItemLinkView(iAppTab, false, (value) =>
            {
                // Clicking the link searches the clicked value under the tag given at
                // construction, but only when the endpoint supports search; otherwise the click
                // does nothing.
                if (iProxyMediaEndpoint.SupportsSearch())
                {
                    iSearcher.Search(value, iTag);
                }
            });

            iSetSubTitle = (value) =>
            {
                link.SetValue(value);
            };

            return link;
        }
    }
}

/*
 * Wraps a content view in a container and can put a header above it showing the browsed item's
 * title and artwork. The header is built only when the caller forces it or a title is available.
 * The TuneIn service gets its own header subclass, and when there is no header the container is
 * marked "noborder". Scroll and refresh calls go to the wrapped view; Refresh also reaches the
 * header when there is one.
 */
using System;

using CyreTro.Os.App;
using CyreTro.Org;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Services;
using Peldevio.KazooLib.Views.ContentView;

namespace Peldevio.KazooLib.Views
{
    public class BrowseInfoView : ContainerWrapper<IContainerControl>, IView
    {
        private readonly IView iView;
        private readonly EndpointContainerViewHeader iHeader;
        private readonly IContainerControl iHeaderContainer;

        public BrowseInfoView(
            AppTab aAppTab,
            IView aView, 
            IWatchable<IRoomController> aWatchableCurrentRoom,
            IProxyMediaEndpoint aProxyMediaEndpoint,
            IMediaDatum aMediaDatum, 
            string aDefaultTitle, 
            uint aImageSize, 
            uint aNoImageSize,
            IPlaylistsController aPlaylists,
            bool aForceHeader,
            IMediaEndpointFavouritesManager aFavouritesManager,
            JScroller aParentScroller,
            Action<IMediaDatum> aShowMetadata)
        {
            iView = aView;

            iContainer = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("browse-info");
            
            // With no media datum the caller's default title is used; otherwise the title comes
            // from the datum.
            String title = aMediaDatum == null ? aDefaultTitle : Helper.GetTitle(aAppTab.Network, aMediaDatum);
            if (aForceHeader || !String.IsNullOrEmpty(title))
            {
                // The artwork lookup also picks the header image size: aImageSize when artwork was
                // found, aNoImageSize when it returned null.
                String image = Helper.GetArtwork(aAppTab.Network, aAppTab.Log, aMediaDatum, aImageSize, null);
                iHeaderContainer = aAppTab.TabHandler.Handler.CreateContainer();

                // Endpoints whose Id matches the TuneIn service id get the TuneIn-specific header;
                // every other endpoint gets the generic one.
                if(aProxyMediaEndpoint.Id == TuneInService.kServiceId)
                {
                    iHeader = new TuneInEndpointContainerViewHeader(aAppTab, aWatchableCurrentRoom, aProxyMediaEndpoint, aMediaDatum, image != null ? aImageSize : aNoImageSize, 
                                                                    aPlaylists, aFavouritesManager, aParentScroller, aShowMetadata);
                }
                else
                {
                    iHeader = new EndpointContainerViewHeader(aAppTab, aWatchableCurrentRoom, aProxyMediaEndpoint, aMediaDatum, image != null ? aImageSize : aNoImageSize, 
                                                              aPlaylists, aFavouritesManager, aParentScroller, aShowMetadata);
                }

                iHeader.AddClass("layout");
                iHeader.Title = title;
                iHeader.ImageUri = image;
                iHeader.HideSpinner();
                
                iHeaderContainer.Add(iHeader);
                iContainer.Add(iHeaderContainer);
            }
            else
            {
                iContainer.AddClass("noborder");
            }

            // The wrapped view is added after any header, so the header sits above the content.
            iContainer.Add(iView);
        }

        /// <summary>
        /// Null when no header was built, that is, when the header was not forced and the title was
        /// null or empty.
        /// </summary>
        public EndpointContainerViewHeader Header
        {
            get
            {
                return iHeader;
            }
        }

        /// <summary>
        /// Null under the same condition as Header.
        /// </summary>
        public IContainerControl HeaderContainer
        {
            get
            {
                return iHeaderContainer;
            }
        }

        public int ScrollPosition
        {
            get
            {
                return iView.ScrollPosition;
            }
            set
            {
                iView.ScrollPosition = value;
            }
        }

        public void PreserveScrollPositionBeforeHide()
        {
            iView.PreserveScrollPositionBeforeHide();
        }

        /// <summary>
        /// Refreshes the content first, then the header if one exists.
        /// </summary>
        public void Refresh()
        {
            iView.Refresh();

            if (iHeader != null)
            {
                iHeader.Refresh();
            }
        }
    }
}

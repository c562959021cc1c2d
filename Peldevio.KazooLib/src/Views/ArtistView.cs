/*
 * Shows an artist page made of a header, with the title, biography text and profile image, above a
 * layout of album tiles. The constructor gets the artist biography from the shared info instance
 * for the handler's thread. It binds the Biography and ProfileImage values to the header, so each
 * update sets the description or image URI and hides the header's spinner. Scroll state, refresh
 * and the text-toggle event are forwarded to the tile layout or to the header. Dispose releases
 * the container, then both bindings, then the biography.
 */
using System;
using CyreTro.Os.App;
using ohApp = CyreTro.Os.App;
using ohOrg = CyreTro.Org;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;
using Peldevio.KazooLib.Views.MediaView.ContentView;
using Peldevio.KazooLib.Views.ContentItemView;
using Peldevio.Kazoo.Info;
using Peldevio.KazooLib.Views.ContentView;

namespace Peldevio.KazooLib.Views
{
    public class ArtistView : ContainerWrapper<ohApp.IContainerControl>, ContentView.IView
    {
        /// <summary>
        /// This size is passed to the header for the artist image.
        /// </summary>
        private const uint kImageSize = 185;
        private const String kInitialTopHeight = "'200px'";
        private readonly TabHandlers iHandlers;
        private readonly ViewTileLayoutDatum<AlbumTileViewWithAlbumDialog> iTileLayout;
        private readonly String iArtistName;

        private readonly EndpointContainerViewHeader iHeader;

        private readonly IArtistBiography iArtistBio;
        private ohApp.Binding<IQueryResult<IBiography>> iBioBinding;
        private ohApp.Binding<IQueryResult<IImage>> iImageBinding;

        public ArtistView(AppTab aAppTab, ViewTileLayoutDatum<AlbumTileViewWithAlbumDialog> aTileLayout,
                          ohApp.IWatchable<IRoomController> aWatchableCurrentRoom,
                          ohApp.IProxyMediaEndpoint aProxyMediaEndpoint, 
                          ohApp.IMediaDatum aArtistDatum, String aArtistName,
                          IPlaylistsController aPlaylists, 
                          IMediaEndpointFavouritesManager aFavouritesManager, ohOrg.JScroller aParentScroller,
                          Action<ohApp.IMediaDatum> aShowMetadata)
        {
            iArtistName = aArtistName;
            iHandlers = aAppTab.TabHandler;

            iTileLayout = aTileLayout;

            var kazooInfo = KazooInfoFactory.GetInstance(iHandlers.Handler.WatchableThread);
            iArtistBio = kazooInfo.GetArtistBiography(iArtistName);
            // A null biography sets the description to an empty string, so older text is replaced
            // rather than kept.
            iBioBinding = KazooInfoFactory.CreateBinding(iArtistBio.Biography, new Action<IBiography>
            (bio =>
            {
                iHeader.Description = bio != null ? bio.Text : "";
                iHeader.HideSpinner();
            }));

            iImageBinding = KazooInfoFactory.CreateBinding(iArtistBio.ProfileImage, new Action<IImage>
            (image =>
            {
                // A null image falls back to the default album image.
                iHeader.ImageUri = (image != null ? image.Uri.ToString() : Config.kDefaultAlbumImage);
                iHeader.HideSpinner();
            }));

            // This assigns the protected container inherited from ContainerWrapper, which Id,
            // Visible, AddClass and the other forwarded members act on.
            iContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass("artist-info", "full-height");

            iHeader = new EndpointContainerViewHeader(aAppTab, aWatchableCurrentRoom, aProxyMediaEndpoint, aArtistDatum, kImageSize, aPlaylists,
                                                              aFavouritesManager, aParentScroller, aShowMetadata);

            iHeader.AddClass("biolayout");

            iHeader.Title = iArtistName;

            // The header is added before the tile layout, so it comes first in the container.
            iContainer.Add(iHeader);
            iContainer.Add(iTileLayout);
        }

        public int ScrollPosition
        {
            get
            {
                return iTileLayout.ScrollPosition;
            }

            set
            {
                iTileLayout.ScrollPosition = value;
            }
        }

        public event EventHandler<AccordionEventArgs> TextStateChanged
        {
            // Subscriptions are stored on the header itself, so handlers fire for the header's
            // accordion changes.
            add { iHeader.TextStateChanged += value; }
            remove { iHeader.TextStateChanged -= value; }
        }
        
        public void PreserveScrollPositionBeforeHide()
        {
            iTileLayout.PreserveScrollPositionBeforeHide();
        }

        public void Refresh()
        {
            iTileLayout.Refresh();
            iHeader.Refresh();
        }

        public override void Dispose()
        {
            // The base call disposes the container; the bindings are then released before the
            // biography whose values they observe.
            base.Dispose();
            iBioBinding.Dispose();
            iImageBinding.Dispose();
            iArtistBio.Dispose();
        }
    }
}

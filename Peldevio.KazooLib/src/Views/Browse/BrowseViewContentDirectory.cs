/*
 * Browse view for a media server. It wraps a ContentBrowser placed in the given container and
 * keeps the subheader's view-change toggle in step with the browser's ViewChangeAvailable value.
 * The constructor creates the browser, shows the header icon and creates the binding. It then sets
 * the server and restores the saved browser history. Show makes the container and subheader parts
 * visible and hands the browser to the subheader. Dispose unbinds the subheader, then tears down
 * the binding, the browser, the title text and the container contents.
 */
using System;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;

using ohApp = CyreTro.Os.App;

namespace Peldevio.KazooLib.Views.Browse
{
    internal class BrowseViewContentDirectory : IBrowseView
    {
        private readonly ohApp.IContainerControl iContainer;
        private ContentBrowser iContentBrowser;

        private readonly MusicSubheaderWidget iSubheaderWidget;

        private ohApp.Binding<bool> iViewChangeAvailableBinding;

        public BrowseViewContentDirectory(AppTab aAppTab, ohApp.IContainerControl aContainer, MusicSubheaderWidget aSubHeaderWidget, ohApp.IProxyMediaEndpoint aMediaEndpoint, ohApp.IWatchable<IRoomController> aWatchableCurrentRoom, MusicViewPersistence aPersistence,
                                        ISearcher aSearcher, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager)
        {
            iContainer = aContainer;
            iSubheaderWidget = aSubHeaderWidget;

            // The text is the message shown when browsing returns no items.
            iContentBrowser = new ContentBrowser(aAppTab, iContainer, aWatchableCurrentRoom, aPersistence, "No results returned<br><br>Have you added your music to your media server?", aSearcher, true, aPlaylists, aFavouritesManager);

            InitialiseHeader();
            // The binding exists before the server and history are loaded, so availability changes
            // caused by loading reach the subheader.
            CreateBindings();

            iContentBrowser.SetServer(aMediaEndpoint);
            iContentBrowser.LoadHistory(aPersistence.WatchableSettings.Value.BrowserHistory, null);
        }

        public void Show()
        {
            iContainer.Visible = true;
            iSubheaderWidget.IconContainer.Visible = true;
            iSubheaderWidget.TitleLabel.Visible = true;

            // The subheader is also handed to other browse views, and the tabbed view sets this
            // flag to false, so Show copies the current value again.
            iSubheaderWidget.ViewChangeVisible = iContentBrowser.ViewChangeAvailable.Value;

            iSubheaderWidget.SetContentBrowser(iContentBrowser);
        }

        public void Hide()
        {
            iContainer.Visible = false;
        }

        public void Refresh()
        {
            iContentBrowser.Refresh();
        }

        public void Dispose()
        {
            // The subheader lets go of the browser before the browser is disposed.
            iSubheaderWidget.Unbind();
            
            iViewChangeAvailableBinding.Dispose();

            iContentBrowser.Dispose();
            // The browser is nulled here, so Navigate, Show or Refresh after Dispose would fail.
            iContentBrowser = null;

            iSubheaderWidget.TitleLabel.Text = String.Empty;

            iContainer.Clear();
        }

        private void InitialiseHeader()
        {
            iSubheaderWidget.IconContainer.Visible = true;
        }

        public void Navigate(ohApp.IMediaDatum aMediaDatum)
        {
            // Navigation starts from the given item with no extra context and an offset of 0.
            iContentBrowser.NavigateToMedia(aMediaDatum, null, 0);
        }

        private void CreateBindings()
        {
            iViewChangeAvailableBinding = new ohApp.Binding<bool>(iContentBrowser.ViewChangeAvailable, delegate(bool viewChangeAvailable)
            {
                iSubheaderWidget.ViewChangeVisible = viewChangeAvailable;
            });
        }
    }
}

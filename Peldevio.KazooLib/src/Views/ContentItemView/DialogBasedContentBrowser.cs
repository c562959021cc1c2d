/*
 * Shows an album or playlist in a modal dialog, or hands an artist to the searcher.
 * NavigateToMedia builds the dialog and waits for its Open event. It then asks
 * CreateSessionActionWidget for a media endpoint session and, in the callback, fills a carousel
 * with the content view and a metadata pane, plus a back button. The closure in iDisposeDialog is
 * shared by the dialog's Closed event, a replacing NavigateToMedia call and late session
 * callbacks. SetServer must run before NavigateToMedia, because the endpoint it stores is what the
 * session widget and the views are given.
 */
using System;
using System.Threading;
using System.Linq;
using CyreTro.Org;
using CyreTro.Os.App;
using CyreTro.Net.ControlPoint;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views.MediaView.ContentView;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views.ContentItemView
{
    public class DialogBasedContentBrowser : IContentBrowser
    {
        readonly AppTab iAppTab;
        readonly IContainerControl iContainer;
        readonly ISearcher iSearcher;
        readonly IWatchable<IRoomController> iWatchableCurrentRoom;
        readonly IPlaylistsController iPlaylists;
        readonly IMediaEndpointFavouritesManager iFavouritesManager;
        readonly DisposeHandler iDisposeHandler;

        /// <summary>
        /// Set only by SetServer and read when NavigateToMedia builds the session widget and views,
        /// so it is still null there if SetServer has not run yet.
        /// </summary>
        IProxyMediaEndpoint iMediaEndpoint;
        /// <summary>
        /// Non-null exactly while a dialog from NavigateToMedia exists; iDisposeDialog clears it,
        /// and the session callback reads null as a sign that the dialog has gone.
        /// </summary>
        CommonDialogWidget iCommonDialogWidget;
        /// <summary>
        /// Rebuilt by each NavigateToMedia call, so it always tears down the latest dialog together
        /// with the locals that call captured.
        /// </summary>
        Action iDisposeDialog;

        /// <summary>
        /// Session behind the views in the open dialog; released on teardown, when a newer session
        /// replaces it, or on Dispose.
        /// </summary>
        IMediaEndpointSession iSession;

        public DialogBasedContentBrowser(AppTab aAppTab, IContainerControl aContainer, ISearcher aSearcher, IWatchable<IRoomController> aWatchableCurrentRoom, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager)
        {
            this.iAppTab = aAppTab;
            this.iContainer = aContainer;
            this.iSearcher = aSearcher;
            this.iWatchableCurrentRoom = aWatchableCurrentRoom;
            this.iPlaylists = aPlaylists;
            this.iFavouritesManager = aFavouritesManager;
            this.iDisposeHandler = new DisposeHandler();
        }

        /// <summary>
        /// An open dialog is closed before the endpoint changes, because its views were built on
        /// the previous endpoint's session.
        /// </summary>
        public void SetServer(IProxyMediaEndpoint aMediaEndpoint)
        {
            iDisposeHandler.WhenNotDisposed(() =>
                {
                    if (iCommonDialogWidget != null)
                    {
                        iCommonDialogWidget.Dialog.CloseDialog();
                    }

                    this.iMediaEndpoint = aMediaEndpoint;
                });
        }

        /// <summary>
        /// Nothing is shown up front; a dialog appears only when NavigateToMedia is called.
        /// </summary>
        public void Show()
        {
        }

        public void Hide()
        {
            iDisposeHandler.WhenNotDisposed(() =>
            {
                if (iCommonDialogWidget != null)
                {
                    iCommonDialogWidget.Dialog.CloseDialog();
                }

            });
        }

        public IWatchable<bool> BackAvailable
        {
            get { throw new NotImplementedException(); }
        }

        public IWatchable<bool> ViewChangeAvailable
        {
            get { throw new NotImplementedException(); }
        }

        public IWatchable<bool> IsHome
        {
            get { throw new NotImplementedException(); }
        }

        public IWatchable<string> Title
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Subscribed only while a dialog is open, and removed in iDisposeDialog, so
        /// iCommonDialogWidget is set whenever this runs and a new search closes the dialog.
        /// </summary>
        private void SearchStarted(object sender, EventArgs e)
        {
            iDisposeHandler.WhenNotDisposed(() => iCommonDialogWidget.Dialog.CloseDialog());
        }

        /// <summary>
        /// Only the first tag in Type decides the path: an artist goes to the searcher and returns,
        /// while any other type opens a new dialog.
        /// </summary>
        public void NavigateToMedia(IMediaDatum aMediaDatum, ITag aParentTag, int aScrollPosition)
        {
            // An artist opens as an artist link does, with its biography and albums, not in a dialog.
            if (aMediaDatum.Type.First() == iAppTab.Network.TagManager.Audio.Artist)
            {
                iSearcher.Search(aMediaDatum[iAppTab.Network.TagManager.Audio.Artist].Value, iAppTab.Network.TagManager.Audio.Artist);
                return;
            }

            // Locals captured by the closures below, so each dialog keeps its own back button and
            // carousel; they are replaced whenever a new session arrives.
            var backButton = default(JButton);
            var viewContainer = default(JCarousel);

            // The old dialog is not closed but disposed at once, with its view and session, as
            // its Closed handler would do.
            if (iCommonDialogWidget != null)
            {
                iDisposeDialog();
            }

            iCommonDialogWidget = new CommonDialogWidget(iAppTab.TabHandler, new JDialogOptions {ParentSelector = ".view-modal-container"}, string.Empty, string.Empty, "0px", "0px", false);
            iContainer.Add(iCommonDialogWidget);
            iCommonDialogWidget.Dialog.AddClass("view-media-modal");
            iCommonDialogWidget.Dialog.OpenDialog();
            
            // The session it creates is delivered later to the callback given to Create, not
            // returned.
            var createSessionWidget = new CreateSessionActionWidget(iAppTab, iMediaEndpoint, null);
            MetaDataView metaDataView = null;
            IControl view = null;

            // Undoes everything done on open and disposes the dialog and what it shows, so none of
            // it stays in the page. Clearing iCommonDialogWidget tells a session that arrives late
            // that the dialog is gone, so it disposes the session itself.
            iDisposeDialog = () =>
            {
                iSearcher.SearchStarted -= SearchStarted;
                if (view != null)
                {
                    view.Dispose();
                }
                if (metaDataView != null)
                {
                    metaDataView.Dispose();
                }
                createSessionWidget.Dispose();
                // A search may have cleared the container already.
                if (iContainer.Contains(iCommonDialogWidget))
                {
                    iContainer.FindAndRemoveChild(iCommonDialogWidget);
                }
                iCommonDialogWidget.Dispose();
                iCommonDialogWidget = null;
                viewContainer = null;
                backButton = null;

                if (iSession != null)
                {
                    iSession.Dispose();
                    iSession = null;
                }

            };
            // Closing the dialog by any route runs the same teardown.
            iCommonDialogWidget.Closed += (s, e) => iDisposeDialog();

            // All content is built only once the dialog reports that it has opened.
            iCommonDialogWidget.Dialog.Open += (s, e) =>
            {
                iSearcher.SearchStarted += SearchStarted;
                iCommonDialogWidget.Body.Add(createSessionWidget);
                // Every delivered session replaces the previous one: the old session, carousel,
                // view and back button are removed before new ones are built.
                createSessionWidget.Create("DialogBasedContentBrowser.NavigateToMedia", aSession =>
                {
                    // WhenNotDisposed returns false once this browser is disposed, and the session
                    // is then disposed here. A dialog closed before the session arrived leaves
                    // iCommonDialogWidget null, and the inner branch disposes the session instead.
                    if (!iDisposeHandler.WhenNotDisposed(() =>
                        {
                            if (iCommonDialogWidget != null)
                            {
                                lock (iSearcher)
                                {
                                    if (iSession != null)
                                    {
                                        iSession.Dispose();
                                        iSession = null;
                                    }

                                    // A non-null carousel means a view from an earlier session
                                    // exists, so that view is disposed together with it.
                                    if (viewContainer != null)
                                    {
                                        iCommonDialogWidget.Body.FindAndRemoveChild(viewContainer);
                                        viewContainer = null;
                                        view.Dispose();
                                    }

                                    if (backButton != null)
                                    {
                                        iCommonDialogWidget.Body.FindAndRemoveChild(backButton);
                                        backButton = null;
                                    }

                                    iSession = aSession;

                                    // Swiping is off, so only Next and Prev move between the first
                                    // slide (the content view) and the second (the metadata).
                                    viewContainer = iAppTab.TabHandler.HandlerOhJ.CreateCarousel(new JCarouselOptions { TouchSwipeable = false, MouseSwipeable = false, Speed = 200 }).WithClass("full-height");

                                    var metaDataContainer = iAppTab.TabHandler.Handler.CreateContainer();

                                    // The callback replaces any previous metadata view, shows the
                                    // back button and slides to the second panel. Init runs only
                                    // after the view is added and the carousel has moved.
                                    view = CreateView(iMediaEndpoint, aSession, aMediaDatum, aParentTag, iSearcher, aMetadata =>
                                    {
                                        if (metaDataView != null)
                                        {
                                            metaDataContainer.FindAndRemoveChild(metaDataView);
                                            metaDataView.Dispose();
                                            metaDataView = null;
                                        }

                                        metaDataView = new MetaDataView(iAppTab, aMetadata, null);
                                        backButton.Visible = true;
                                        metaDataContainer.Add(metaDataView);
                                        viewContainer.Next();
                                        metaDataView.Init();

                                        // Reporting closes this dialog and adds the report dialog
                                        // to the outer container in its place.
                                        metaDataView.ReportClicked += (sr, er) =>
                                        {
                                            iCommonDialogWidget.Dialog.CloseDialog();
                                            iContainer.Add(
                                                Helper.CreateReportToPeldevioDialog(
                                                    iAppTab, iContainer));
                                        };
                                    });

                                    // Order matters: the view is slide one and the metadata slide
                                    // two, which Next and Prev rely on.
                                    viewContainer.Add(view);
                                    viewContainer.Add(metaDataContainer);

                                    backButton = iAppTab.TabHandler.HandlerOhJ.CreateButton(string.Empty).WithClass("icon-Arrow-Left back-btn-widget common-text");
                                    backButton.Visible = false;
                                    backButton.FadeIn = 500;
                                    backButton.FadeOut = 250;
                                    // Going back returns to the content view and hides the button
                                    // again until metadata is shown.
                                    backButton.Vclick += (s1, e1) =>
                                    {
                                        viewContainer.Prev();
                                        backButton.Visible = false;
                                    };
                                    iCommonDialogWidget.Body.Add(backButton);
                                    iCommonDialogWidget.Body.Add(viewContainer);
                                    viewContainer.Init();
                                }
                            }
                            else
                            {
                                aSession.Dispose();
                            }
                        }))
                    {
                        aSession.Dispose();
                    }
                });
            };
        }

        public void NavigateBack()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Chooses the view by the first Type tag. Playlists get ViewPlaylist and albums get
        /// ViewAlbum, each reading through a SnapshotProviderBrowse over the session. Any other tag
        /// fails the assertion and returns null.
        /// </summary>
        IControl CreateView(IProxyMediaEndpoint aMediaEndpoint, IMediaEndpointSession aMediaEndpointSession, IMediaDatum aMediaDatum, ITag aParentTag, ISearcher aSearcher, Action<IMediaDatum> aShowMetadata)
        {
            Do.Assert(aMediaDatum.Type.Count() > 0);
            var tag = aMediaDatum.Type.First();

            if (tag == iAppTab.Network.TagManager.Playlist.Playlist)
            {
                var provider =
                    new Lib.ContentData.SnapshotProviderBrowse(aMediaEndpointSession, aMediaDatum);
                return new ViewPlaylist(iAppTab, this, aMediaDatum, provider, iWatchableCurrentRoom, aParentTag, aMediaDatum, 0, aMediaEndpoint, aPos => { }, aSearcher, aShowMetadata, iPlaylists, iFavouritesManager);
            }

            if (tag == iAppTab.Network.TagManager.Audio.Album)
            {
                var provider =
                    new Lib.ContentData.SnapshotProviderBrowse(aMediaEndpointSession, aMediaDatum);
                return new ViewAlbum(iAppTab, this, aMediaDatum, provider, iWatchableCurrentRoom, aParentTag, aMediaDatum, 0, aMediaEndpoint, aPos => { }, aSearcher, aShowMetadata, iPlaylists, iFavouritesManager);
            }

            Do.Assert(false);
            return null;
        }

        /// <summary>
        /// The handler is disposed first, so a session arriving later takes the path that disposes
        /// it rather than storing it.
        /// </summary>
        public void Dispose()
        {
            iDisposeHandler.Dispose();
            if (iSession != null)
            {
                iSession.Dispose();
                iSession = null;
            }
        }

    }
}

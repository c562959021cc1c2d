/*
 * Shows the playlists browser for the current room. It is a MusicView placed next to a message
 * widget that stands in for it when no room is set or playlists are not enabled. SetRoom replaces
 * the watcher on the playlists controller's Enabled value, and that watcher switches between the
 * MusicView and a "Loading" message. The outer container starts hidden and is toggled by Show and
 * Hide.
 */
using System;

using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views
{
    public class PlaylistsView : IControl, IDisposable
    {
        private static string kTopLevelCssClass = "playlists";

        private readonly AppTab iAppTab;
        private readonly IContainerControl iContainer;
        private readonly IContainerControl iControlsContainer;

        private readonly MusicView iMusicView;
        private readonly IPlaylistsController iPlaylists;

        private IDisposable iBindingPlaylistsEnabled;
        private NoDataWidget iNoDataWidget;

        public PlaylistsView(
            AppTab aAppTab,
            IWatchableJsonSettings<IMusicViewSettings> aWatchableMusicSettings, 
            IPlatformRunnerOptions aPlatformRunnerOptions,
            IPlaylistsController aPlaylists,
            IMediaEndpointFavouritesManager aFavouritesManager)
        {
            iAppTab = aAppTab;
            iPlaylists = aPlaylists;

            // Hidden until Show is called, even though its contents are built now.
            iContainer = iAppTab.TabHandler.Handler.CreateContainer().WithClass("full-width full-height common-background playlists-container").WithClass(kTopLevelCssClass);
            iContainer.Visible = false;

            iControlsContainer = iAppTab.TabHandler.Handler.CreateContainer().WithClass("full-width full-height absolute");
            iContainer.Add(iControlsContainer);

            // The MusicView is created once, pointed at the playlists endpoint, and reused for
            // every room; only SetRoom changes its room.
            iMusicView = new MusicView(iAppTab, aWatchableMusicSettings, aPlatformRunnerOptions, kTopLevelCssClass, "Find Music", aPlaylists, aFavouritesManager, false);
            iMusicView.SetServer(aPlaylists.Endpoint);
            iControlsContainer.Add(iMusicView);

            // Starts with the searching message because no room has been set yet.
            ShowUnavailable("Searching for room...");
        }

        public void Show()
        {
            iContainer.Visible = true;
            // Refreshes only when the MusicView is currently visible, so a view hidden behind the
            // message widget is not refreshed.
            if (iMusicView.Container.Visible)
            {
                iMusicView.Refresh();
            }
        }

        public void Hide()
        {
            iContainer.Visible = false;
        }

        /// <summary>
        /// The previous watcher is disposed first so an earlier room's Enabled changes can no
        /// longer switch the display. Both null and RoomController.Empty count as no room.
        /// </summary>
        public void SetRoom(IRoomController aRoom)
        {
            if (iBindingPlaylistsEnabled != null)
            {
                iBindingPlaylistsEnabled.Dispose();
                iBindingPlaylistsEnabled = null;
            }

            HideControls();

            if (aRoom == null || aRoom == RoomController.Empty)
            {
                ShowUnavailable("Searching for room...");
            }
            else
            {
                // The callback decides which of the MusicView and the "Loading" message is
                // visible, each time it receives an Enabled value.
                iBindingPlaylistsEnabled = iPlaylists.Enabled.CreateWatcher(enabled =>
                {
                    if (enabled)
                    {
                        HideUnavailable();
                        iMusicView.Show();
                    }
                    else
                    {
                        HideControls();
                        ShowUnavailable("Loading");
                    }
                });
            }

            // The MusicView gets the room in every case, including null or Empty.
            iMusicView.SetRoom(aRoom);
        }

        /// <summary>
        /// HideControls removes any current message widget first, so at most one NoDataWidget is
        /// ever in the container.
        /// </summary>
        private void ShowUnavailable(string aMessage)
        {
            HideControls();
            iNoDataWidget = new NoDataWidget(iAppTab.TabHandler, aMessage);
            iControlsContainer.Add(iNoDataWidget);
        }

        private void HideUnavailable()
        {
            if (iNoDataWidget != null)
            {
                iControlsContainer.FindAndRemoveChild(iNoDataWidget);
                iNoDataWidget = null;
            }
        }

        /// <summary>
        /// Leaves nothing visible in the controls container; callers then show either the message
        /// or the MusicView.
        /// </summary>
        private void HideControls()
        {
            HideUnavailable();
            iMusicView.Hide();
        }

        #region IControl implementation

        public string Id
        {
            get
            {
                return iContainer.Id;
            }
        }

        #endregion IControl implementation

        #region IDisposable implementation
        /// <summary>
        /// Stops the Enabled watcher before removing children so its callback cannot add controls
        /// during teardown.
        /// </summary>
        public void Dispose()
        {
            if (iBindingPlaylistsEnabled != null)
            {
                iBindingPlaylistsEnabled.Dispose();
                iBindingPlaylistsEnabled = null;
            }

            HideControls();

            iControlsContainer.FindAndRemoveChild(iMusicView);
            iContainer.Clear();
        }
        #endregion IDisposable implementation
    }
}

/*
 * Provides a toolbar queue button whose badge shows the current room's queue count and which opens
 * a queue dialog on click. SetRoom replaces a binding on the room's music Enabled flag. That
 * binding toggles the disabled classes and creates or drops a nested binding on the music
 * snapshot, which feeds the badge. The QueueWidget is created on the first click, added to the
 * dialog container, and updated by later SetRoom calls.
 */
using System;

using Peldevio.KazooLib.Lib;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Widgets
{
    public class QueueButtonWidget : IControl
    {
        private readonly IContainerControl iQueueDialogContainer;
        private readonly IContainerControl iQueueContainer;
        private readonly ILabelControl iQueueBadge;

        private Binding<Boolean> iQueueEnabledBinding;
        private Binding<IWatchableSnapshot<IMediaPreset>> iQueueBinding;

        private QueueWidget iQueueWidget;

        private IRoomController iCurrentRoom;

        public QueueButtonWidget(AppTab aAppTab, IContainerControl aQueueDialogContainer, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager)
        {
            iQueueDialogContainer = aQueueDialogContainer;
            // The button starts with the disabled classes, and only the Enabled binding removes
            // them.
            iQueueContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("common-link right action-queue header-widget-icon-container-disabled ohjdialog-disabled disabled");
            iQueueContainer.Add(aAppTab.TabHandler.Handler.CreateLabel(String.Empty).WithClass("btn-toolbar icon-Playlist"));

            iQueueBadge = aAppTab.TabHandler.Handler.CreateLabel(String.Empty).WithClass("badge");
            iQueueContainer.Add(iQueueBadge);

            // A click builds the queue widget once, giving it the room stored at that moment;
            // later clicks only reopen it.
            iQueueContainer.Click += (s, e) =>
            {
                if (iQueueWidget == null)
                {
                    iQueueWidget = new QueueWidget(aAppTab, iQueueDialogContainer, this, aPlaylists, aFavouritesManager);
                    iQueueWidget.SetRoom(iCurrentRoom);
                    iQueueDialogContainer.Add(iQueueWidget);
                }
                iQueueWidget.Open();
            };
        }

        /// <summary>
        /// Releases the bindings, then removes the created queue widget, if any, from the dialog
        /// container.
        /// </summary>
        public void Dispose()
        {
            Unbind();

            RemoveQueue();
        }

        public IContainerControl Container
        {
            get { return iQueueContainer; }
        }

        public string Id
        {
            get { return iQueueContainer.Id; }
        }

        /// <summary>
        /// The badge is hidden first so a stale count does not show while no binding feeds it.
        /// </summary>
        private void Unbind()
        {
            iQueueBadge.Visible = false;
            if (iQueueEnabledBinding != null)
            {
                iQueueEnabledBinding.Dispose();
                iQueueEnabledBinding = null;
            }
            if (iQueueBinding != null)
            {
                iQueueBinding.Dispose();
                iQueueBinding = null;
            }
        }

        private void RemoveQueue()
        {
            // The field is nulled after removal, so a later click builds a fresh queue widget.
            if (iQueueWidget != null)
            {
                Helper.FindAndRemoveChild(iQueueDialogContainer, iQueueWidget);
                iQueueWidget = null;
            }
        }

        public void SetRoom(IRoomController aCurrentRoom)
        {
            // Old bindings are dropped first so callbacks from the previous room stop updating
            // this button.
            Unbind();

            iCurrentRoom = aCurrentRoom;

            // An existing queue widget follows the new room. When none exists yet, iCurrentRoom is
            // stored and used when the widget is first built.
            if (iQueueWidget != null)
            {
                iQueueWidget.SetRoom(aCurrentRoom);
            }

            // A null room leaves the button unbound, with its badge hidden.
            if (aCurrentRoom != null)
            {
                iQueueEnabledBinding =
                    new Binding<bool>(aCurrentRoom.Music.Enabled,
                                      (enabled) =>
                                      {
                                          // Each Enabled change hides the badge and disposes any
                                          // snapshot binding before deciding, so at most one
                                          // snapshot binding exists at a time.
                                          iQueueBadge.Visible = false;
                                          if (enabled)
                                          {
                                              iQueueContainer.RemoveClass("header-widget-icon-container-disabled ohjdialog-disabled disabled");
                                              if (iQueueBinding != null)
                                              {
                                                  iQueueBinding.Dispose();
                                                  iQueueBinding = null;
                                              }
                                              iQueueBinding = new Binding<IWatchableSnapshot<IMediaPreset>>(
                                                  aCurrentRoom.Music.Snapshot,
                                                  (snapshot) =>
                                                  {
                                                      // The badge shows snapshot.Total; for example, a
                                                      // queue with 12 entries reads "12".
                                                      iQueueBadge.Text = snapshot.Total.ToString();
                                                      iQueueBadge.Visible = true;
                                                  });
                                          }
                                          else
                                          {
                                              // Disabling restores the same class list the
                                              // constructor applied and stops count updates.
                                              iQueueContainer.AddClass("header-widget-icon-container-disabled ohjdialog-disabled disabled");
                                              if (iQueueBinding != null)
                                              {
                                                  iQueueBinding.Dispose();
                                                  iQueueBinding = null;
                                              }
                                          }
                                      });
            }
        }
    }
}

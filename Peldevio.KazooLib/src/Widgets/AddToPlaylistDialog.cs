/*
 * Shows a modal "Add to..." dialog that lets the user either append to an existing playlist or
 * create a new one by name. The body holds a list bound to the controller's watchable playlists,
 * rebuilt on each change with the most recently modified playlist first. Picking a row passes that
 * playlist to the append callback. The footer holds a textbox and Save button that pass the typed
 * name to the create callback. Closing the dialog releases the binding and, unless the dialog was
 * disposed, calls the closed callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldevio.KazooLib.Lib;
using telreRen;
using CyreTro.Os.App;
using CyreTro.Org;

namespace Peldevio.KazooLib.Widgets
{
    public class AddToPlaylistDialog : IDisposable
    {
        readonly AppTab iAppTab;
        readonly IPlaylistsController iPlaylists;
        readonly TabHandlers iHandlers;
        readonly Action<String> iCreateRequested;
        readonly Action<IPlaylist> iAppendRequested;
        readonly Action iClosed;
        CommonDialogWidget iDialog;
        Binding<IEnumerable<IPlaylist>> iBindingPlaylists;
        Boolean iDisposed;
        IContainerControl iListContainer;

        public AddToPlaylistDialog(AppTab aAppTab, IPlaylistsController aPlaylists, Action<String> aCreateRequested, Action<IPlaylist> aAppendRequested, Action aClosed)
        {
            iAppTab = aAppTab;
            iPlaylists = aPlaylists;
            iHandlers = iAppTab.TabHandler;
            iCreateRequested = aCreateRequested;
            iAppendRequested = aAppendRequested;
            iClosed = aClosed;
            CreateControls();
        }

        /// <summary>
        /// Hides the list and adds a large spinner to the body, for use while a request made from
        /// this dialog is pending.
        /// </summary>
        public void ShowSpinner()
        {
            iListContainer.Visible = false;
            iDialog.Body.Add(new SpinnerWidget(iHandlers, "spinner-lg", true));
        }

        public void CloseDialog()
        {
            Do.Assert(!iDisposed);
            iDialog.Dialog.CloseDialog();
        }

        void CreateControls()
        {
            iDialog = new CommonDialogWidget(iHandlers, new JDialogOptions { Modal = true }, "Add to...", "icon-AddTo", "40px", "40px", true);
            // Two handlers are attached to Closed: this one notifies the owner, and the next one
            // releases the playlist binding so a closed dialog no longer rebuilds its list.
            iDialog.Closed += (s, e) =>
                {
                    if (!iDisposed)
                    {
                        iClosed();
                    }
                };
            iDialog.Dialog.AddClass("widget-addto-dialog");
            iDialog.Closed += (s, e) =>
                {
                    if (iBindingPlaylists != null)
                    {
                        iBindingPlaylists.Dispose();
                        iBindingPlaylists = null;
                    }
                };
            iDialog.Dialog.OpenDialog();
            iDialog.Footer.Add(CreateNewTextbox());

            iListContainer = CreateSelectExistingList();
            iDialog.Body.Add(iListContainer);
        }

        IContainerControl CreateSelectExistingList()
        {
            IContainerControl container = iHandlers.Handler.CreateContainer().WithClass("full-height");
            var scroller = iHandlers.HandlerOhJ.CreateScroller(new JScrollerOptions()).WithClass("widget-addto-dialog-playlists-container view-list-alternating");

            container.Add(scroller);
            
            // Runs for each playlist set. The scroller is cleared first so it shows only the
            // latest set.
            iBindingPlaylists = new Binding<IEnumerable<IPlaylist>>(iPlaylists.WatchablePlaylists, playlists =>
                {
                    scroller.Clear();
                    // Sorted newest first by LastModified: playlists with values 2, 1 and 3 appear
                    // in the order 3, 2, 1.
                    foreach (IPlaylist playlist in playlists.OrderByDescending(p => p.LastModified))
                    {
                        IContainerControl playlistButton = iHandlers.Handler.CreateContainer().WithClass("widget-addto-dialog-playlist common-link");
                        // The label is the playlist's title tag, looked up through the network's
                        // tag manager. An empty or null title shows as "()".
                        string name = playlist.MediaDatum[iAppTab.Network.TagManager.Playlist.Title].Value;
                        if (String.IsNullOrEmpty(name))
                        {
                            name = "()";
                        }

                        playlistButton.Add(iHandlers.Handler.CreateLabel(name));
                        playlistButton.Click += (s, e) =>
                            {
                                if (iDisposed)
                                    return;
                                iAppendRequested(playlist);
                            };

                        scroller.Add(playlistButton);
                    }
                    scroller.Refresh();
                });

            return container;
        }

        IContainerControl CreateNewTextbox()
        {
            IContainerControl container = iHandlers.Handler.CreateContainer().WithClass("create-playlist-textbox-container border-top");
            // Save starts disabled and becomes enabled only while the textbox holds text.
            JButton savePlaylistButton = iHandlers.HandlerOhJ.CreateButton("Save").WithClass("pull-right common-link common-border-link");
            container.Add(savePlaylistButton);
            savePlaylistButton.Disabled = true;
            JTextbox createPlaylistTextbox = iHandlers.HandlerOhJ.CreateTextbox(new JTextboxOptions{Confirm = false, Placeholder = "New Playlist"});
            
            IContainerControl holder = iHandlers.Handler.CreateContainer().WithClass("create-playlist-textbox-container-inner");
            IContainerControl clearContainer = iHandlers.Handler.CreateContainer().WithClass("create-playlist-textbox-clear common-link");
            clearContainer.Disabled = true;

            // Save disables itself before reporting, so a second click cannot request another
            // creation until the text changes and re-enables it.
            savePlaylistButton.Vclick += (s, e) =>
                {
                    if (iDisposed)
                        return;
                    savePlaylistButton.Disabled = true;
                    iCreateRequested(createPlaylistTextbox.Text);
                };
            // Runs after text changes, throttled. The clear control and Save are enabled only for
            // non-empty text, and Save stays disabled once the dialog is disposed.
            createPlaylistTextbox.ThrottledChange += (s, e) =>
                {
                    clearContainer.Disabled = createPlaylistTextbox.Text == String.Empty;
                    savePlaylistButton.Disabled = createPlaylistTextbox.Text == String.Empty || iDisposed;
                };
            // Enter calls the create callback for non-empty text while not disposed. Unlike Save,
            // it leaves the button's state as it is.
            createPlaylistTextbox.Enter += (s, e) =>
                {
                    if (createPlaylistTextbox.Text != String.Empty && !iDisposed)
                    {
                        iCreateRequested(createPlaylistTextbox.Text);
                    }
                };
            // Clearing empties the text and applies the same rules as a change, so the clear
            // control and Save both become disabled.
            clearContainer.Click += (s, e) =>
                {
                    createPlaylistTextbox.Text = "";
                    clearContainer.Disabled = createPlaylistTextbox.Text == String.Empty;
                    savePlaylistButton.Disabled = createPlaylistTextbox.Text == String.Empty || iDisposed;
                };

            ILabelControl closeButton = iHandlers.Handler.CreateLabel(string.Empty).WithClass("header-widget-icon icon-Close");
            clearContainer.Add(closeButton);
            holder.Add(clearContainer);
            holder.Add(createPlaylistTextbox);
            container.Add(holder);

            return container;
        }

        /// <summary>
        /// Releasing the binding can happen here or in the Closed handler. Each path nulls the
        /// field after disposing, so whichever runs second skips it. The flag is set before the
        /// dialog is disposed, so its close event does not reach the closed callback.
        /// </summary>
        public void Dispose()
        {
            if (iBindingPlaylists != null)
            {
                iBindingPlaylists.Dispose();
                iBindingPlaylists = null;
            }
            Do.Assert(!iDisposed);
            iDisposed = true;
            iDialog.Dispose();
        }
    }
}

/*
 * Shows a modal dialog that lists the folders from a folder provider and passes the one the user
 * picks to the add-to callback. The constructor asks the provider to update, then builds and opens
 * the dialog. It binds the list to the provider's watchable folders, so each change rebuilds the
 * buttons. When an update holds exactly one folder, that folder is chosen automatically once and
 * the dialog is closed. The disposed flag gates every callback, so after Dispose neither a click
 * nor a close reports back to the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldevio.KazooLib.Lib;
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.TuneIn;

namespace Peldevio.KazooLib.Widgets
{
    public class AddToFolderDialog : IDisposable
    {
        readonly AppTab iAppTab;
        readonly TabHandlers iHandlers;
        readonly Action iClosed;
        readonly Action<IFolder> iAddToRequested;
        readonly IFolderProvider iFolderProvider;
        CommonDialogWidget iDialog;
        Boolean iDisposed;
        /// <summary>
        /// Set the first time a one-folder list is chosen automatically, so later single-folder
        /// updates do not request a folder again.
        /// </summary>
        Boolean iSingleFolderChosen;
        IContainerControl iListContainer;
        /// <summary>
        /// Display names from the latest update, in provider order, with empty names replaced by
        /// "()".
        /// </summary>
        List<String> iFolderNames;
        Binding<IEnumerable<IFolder>> iBindingFolders;

        public AddToFolderDialog(AppTab aAppTab, Action<IFolder> aAddToRequested, Action aClosed, IFolderProvider aFolderProvider)
        {
            iAppTab = aAppTab;
            iHandlers = iAppTab.TabHandler;
            iAddToRequested = aAddToRequested;
            iClosed = aClosed;
            iFolderProvider = aFolderProvider;
            iFolderProvider.Update();
            CreateControls();
        }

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
            iDialog = new CommonDialogWidget(iHandlers, new JDialogOptions {Modal = true}, "Select TuneIn favourites folder...",
                                                "icon-Folder-Root", "45px", "0px", true);
            iDialog.Dialog.AddClass("widget-addto-dialog");
            // A close started by the user or by CloseDialog reports to the owner. A close raised
            // after Dispose has set the flag is not reported.
            iDialog.Closed += (s, e) =>
                {
                    if (!iDisposed)
                    {
                        iClosed();
                    }
                };
            iDialog.Dialog.OpenDialog();
            iListContainer = CreateSelectExistingList();
            iDialog.Body.Add(iListContainer);
        }

        IContainerControl CreateSelectExistingList()
        {
            IContainerControl container = iHandlers.Handler.CreateContainer().WithClass("full-height");
            var scroller = iHandlers.HandlerOhJ.CreateScroller(new JScrollerOptions()).WithClass("widget-addto-dialog-playlists-container view-list-alternating");

            container.Add(scroller);

            // Runs for each new folder set and rebuilds the whole list; for example, an update
            // with folders A and B clears the scroller and then adds two buttons, A first.
            iBindingFolders = new Binding<IEnumerable<IFolder>>(iFolderProvider.WatchableFolders, folders =>
                {
                    // An update with exactly one folder passes that folder to the add-to callback
                    // and closes the dialog, but only on the first such update. The list below is
                    // still rebuilt from that same set.
                    if (folders.Count() == 1 && !iSingleFolderChosen)
                    {
                        iSingleFolderChosen = true;
                        iAddToRequested(folders.Single());
                        CloseDialog();
                    }
                    scroller.Clear();
                    iFolderNames = new List<string>();
                    foreach (IFolder folder in folders)
                    {
                        IContainerControl playlistButton = iHandlers.Handler.CreateContainer().WithClass("widget-addto-dialog-playlist common-link");
                        String name = folder.Name;
                        if (String.IsNullOrEmpty(name))
                        {
                            name = "()";
                        }
                        iFolderNames.Add(name);
                        playlistButton.Add(iHandlers.Handler.CreateButton(name));
                        // Each handler captures its own loop variable, so a click reports that
                        // button's folder. Clicks after disposal are ignored.
                        playlistButton.Click += (s, e) =>
                            {
                                if (iDisposed)
                                    return;
                                iAddToRequested(folder);
                            };
                        scroller.Add(playlistButton);
                    }
                    scroller.Refresh();
                });

            return container;
        }

        /// <summary>
        /// The binding is released first so no further folder updates touch the list. The flag is
        /// then set before the dialog is disposed, so its close event does not call the closed
        /// callback.
        /// </summary>
        public void Dispose()
        {
            if (iBindingFolders != null)
            {
                iBindingFolders.Dispose();
                iBindingFolders = null;
            }
            Do.Assert(!iDisposed);
            iDisposed = true;
            iDialog.Dispose();
        }
    }
}

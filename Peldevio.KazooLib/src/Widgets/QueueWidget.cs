/*
 * Shows the current room's play queue in a popup dialog anchored to the queue button, where the
 * user can reorder and remove tracks, toggle shuffle and repeat, and save the queue as a new named
 * playlist. The constructor builds every control and then creates the play-mode binding and the
 * two snapshot providers. SetRoom swaps the room and hands its music watcher to both providers.
 * Opening the dialog binds the list to the room's music, and closing it unbinds. While music is
 * enabled the widget registers itself as a watcher of the current index, so ItemOpen and
 * ItemUpdate move the list's scroll position and highlight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using telreRen;
using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Lib.ContentData;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Providers;

namespace Peldevio.KazooLib.Widgets
{
    /// <summary>
    /// Implements IWatcher&lt;int&gt; so it can be added to the room music's InfoCurrentIndex while
    /// the dialog is bound and music is enabled.
    /// </summary>
    public class QueueWidget : IControl, IDisposable, IWatcher<int>
    {
        private const uint kBadgeTimer = 700;
        /// <summary>
        /// Heights for the layout's top region. The expanded value leaves room for the
        /// playlist-name textbox row under the action buttons.
        /// </summary>
        private const string kTopSizeCollapsed = "104px";
        private const string kTopSizeExpanded = "140px";
        private readonly IMediaEndpointFavouritesManager iFavouritesManager;
        private readonly IPlaylistsController iPlaylists;
        private AppTab iAppTab;
        private QueueButtonWidget iButton;
        private EditablePlaylistWidget<IMediaPreset> iEditablePlaylistWidget;
        private JDialog iContainer;
        private JBorderLayout iLayout;
        private TabHandlers iHandlers;
        private LargeIconButtonWidget iShuffleBtn;
        private LargeIconButtonWidget iRepeatBtn;
        private LargeIconButtonWidget iQueueEditLargeIconButtonWidget;
        private LargeIconButtonWidget iRemoveSelectedBtn;
        private LargeIconButtonWidget iCreatePlaylistButton;
        private JContainer iQueueActionContainer;
        private JContainer iQueueEditContainer;
        private IControlBinding iPlayModeBinding;
        private IRoomController iCurrentRoom;
        private JScroller iScroller;
        /// <summary>
        /// Read-only provider, bound when the list is not in edit mode.
        /// </summary>
        private MediaPresetSnapshotProvider iMediaPresetSnapshotProvider;
        /// <summary>
        /// Writer provider, bound in edit mode. Both providers get the room's music watcher in
        /// SetRoom.
        /// </summary>
        private MediaPresetSnapshotProviderWriter iMediaPresetSnapshotProviderWriter;
        /// <summary>
        /// Adapter currently feeding the list. It is replaced on every provider bind and cleared by
        /// UnbindMusic.
        /// </summary>
        private SnapshotProviderPreset iDataMediaPreset;
        private StandardRoomWatcherMusic iStandardRoomWatcherMusic;
        /// <summary>
        /// Watches the room music's Enabled value. Only one exists at a time; BindMusic and
        /// UnbindMusic dispose the previous one.
        /// </summary>
        private Binding<bool> iEnabledBinding;
        /// <summary>
        /// True while this widget is registered on InfoCurrentIndex. It keeps AddWatcher and
        /// RemoveWatcher from running twice in a row.
        /// </summary>
        private bool iHasPlaylist;
        private IPlaylistSizes iPlaylistSizes;
        private ILabelControl iHeaderLabel;
        private IContainerControl iCreatePlaylistTextboxContainer;
        private JTextbox iCreatePlaylistTextbox;
        private ILabelControl iCreatePlaylistTextboxClear;
        private IContainerControl iClearContainer;
        private JButton iSavePlaylistButton;
        private IContainerControl iMessageContainer;

        public QueueWidget(AppTab aAppTab, IContainerControl aMessageContainer, QueueButtonWidget aButton, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager)
        {
            iAppTab = aAppTab;
            iMessageContainer = aMessageContainer;
            iHandlers = iAppTab.TabHandler;
            iButton = aButton;
            iPlaylists = aPlaylists;
            iFavouritesManager = aFavouritesManager;

            // Created before CreateControls because the editable list and each PlaylistViewItem
            // receive this sizes object.
            iPlaylistSizes = new EditiableQueueSizes();

            // CreateControls must come first: Bind hands the repeat and shuffle buttons to
            // MusicPlayModeBinding. At this point iCurrentRoom is still null.
            CreateControls();
            Bind();
        }

        /// <summary>
        /// Switches the list to another snapshot provider. It unbinds the old adapter, hides the
        /// list, wraps the room music's Enabled value and the provider in a new adapter, and binds
        /// it to the list's SetDataProvider. iStandardRoomWatcherMusic must be non-null here,
        /// because it is dereferenced when the adapter is built.
        /// </summary>
        private void BindMediaPresetSnapshotProvider(IMediaPresetSnapshotProvider aMediaPresetSnapshotProvider)
        {
            if (iDataMediaPreset != null)
            {
                iDataMediaPreset.Unbind();
            }

            iEditablePlaylistWidget.ListVisible = false;

            iDataMediaPreset = new SnapshotProviderPreset(iStandardRoomWatcherMusic.Enabled, aMediaPresetSnapshotProvider);
            iDataMediaPreset.Bind(iEditablePlaylistWidget.SetDataProvider);
        }

        private void CreatePlaylistControl()
        {
            // The lambdas are the list's callbacks, in order: edit-mode change, selection count,
            // enabled state, reorder, item-view factory and inner-control factory.
            iEditablePlaylistWidget = new EditablePlaylistWidget<IMediaPreset>(iAppTab, iScroller, iPlaylistSizes, new MediaPresetGroupableListItem(iAppTab.Network.TagManager), (aEditMode, aBind) =>
            {
                // Outside edit mode the Edit/Save/Shuffle/Repeat row is shown with the read
                // provider; in edit mode the Done/Remove row is shown with the writer provider.
                // When aBind is false only the visible row changes and the bound provider stays as
                // it is.
                if (!aEditMode)
                {
                    iQueueActionContainer.Visible = true;
                    iQueueEditContainer.Visible = false;

                    if (aBind)
                    {
                        BindMediaPresetSnapshotProvider(iMediaPresetSnapshotProvider);
                    }
                }
                else
                {
                    iQueueActionContainer.Visible = false;
                    iQueueEditContainer.Visible = true;

                    if (aBind)
                    {
                        BindMediaPresetSnapshotProvider(iMediaPresetSnapshotProviderWriter);
                    }
                }
            }, aSelected =>
            {
                // The selection count drives the Remove button. With 3 selected the badge reads
                // "3" and the button is enabled; with 0 the badge is blank and the button is
                // disabled.
                if (aSelected > 0)
                {
                    iRemoveSelectedBtn.Badge = aSelected.ToString();
                    iRemoveSelectedBtn.Container.Disabled = false;
                }
                else
                {
                    iRemoveSelectedBtn.Badge = string.Empty;
                    iRemoveSelectedBtn.Container.Disabled = true;
                }
            }, aState =>
            {
                // An Empty or Disabled queue disables the action buttons and collapses the save
                // textbox. Any other state enables them.
                ToggleQueueDisabled(aState == EPlaylistEnabledState.Empty ||
                                    aState == EPlaylistEnabledState.Disabled);
            }, OnReorder, (aPreset, aValueGroup) =>
            {
                return new PlaylistViewItem(aPreset, iPlaylistSizes, aValueGroup);
            }, () =>
            {
                return new EditablePlaylistInnerControl(iAppTab.Network, iAppTab.TabHandler, iAppTab.ImageScheduler, iAppTab.Log, iFavouritesManager);
            });
        }

        private void CreateControls()
        {
            // The dialog is positioned at the queue button, which also opens it.
            iContainer = iHandlers.HandlerOhJ.CreateDialog(new JDialogOptions
            {
                Position = iButton,
                OpenBtn = iButton,
                BackDropCssClass = "clearbackdrop",
                Anchor = "topright"
            })
                .WithClass("popup-list-playinfo common-fixed-element widget-queue-dialog view-playlist");

            iContainer.Add(iAppTab.TabHandler.Handler.CreateContainer().WithClass(" widget-popover-arrow widget-popover-arrow-top widget-popover-arrow-pullright"));

            // These handlers bind music on open and unbind it on close, so watchers and data
            // providers exist only while the dialog is showing.
            iContainer.Open += QueueListDialogOpen;
            iContainer.Close += QueueListDialogClose;

            // The top region starts at the collapsed height, and the bottom region has no height.
            iLayout = iHandlers.HandlerOhJ.CreateBorderLayout(new JBorderLayoutOptions
            {
                TopHeight = kTopSizeCollapsed,
                BottomHeight = "0px",
            });

            iLayout.AddClass("common-background");
            iLayout.Top.AddClass("common-background");

            iHeaderLabel = iHandlers.Handler.CreateLabel("Searching for room...")
                .WithClass("header-widget-text header-widget-select-text common-text common-background widget-queue-dialog-title");

            iLayout.Top.Add(iHeaderLabel);
            iLayout.Middle.AddClass("common-background");

            iScroller = iHandlers.HandlerOhJ.CreateScroller(new JScrollerOptions()).WithClass("border-top");
            iLayout.Middle.Add(iScroller);

            CreatePlaylistControl();

            iQueueActionContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass("common-link");

            iQueueEditLargeIconButtonWidget = new LargeIconButtonWidget(iAppTab, string.Empty, "icon-Settings", "Edit");
            iQueueActionContainer.Add(iQueueEditLargeIconButtonWidget);

            iCreatePlaylistButton = new LargeIconButtonWidget(iAppTab, string.Empty, "icon-Save", "Save");
            iQueueActionContainer.Add(iCreatePlaylistButton);
            // The Save icon toggles the playlist-name row, using the row's current visibility as
            // the state.
            iCreatePlaylistButton.Container.Vclick += (s, e) =>
            {
                if (iCreatePlaylistTextboxContainer.Visible)
                {
                    ToggleCreatePlaylistTextboxVisibility(false);
                }
                else
                {
                    ToggleCreatePlaylistTextboxVisibility(true);
                }
            };

            iCreatePlaylistTextboxContainer =
                iHandlers.Handler.CreateContainer().WithClass("create-playlist-textbox-container");
            iCreatePlaylistTextboxContainer.Visible = false;

            iSavePlaylistButton =
                iHandlers.HandlerOhJ.CreateButton("Save")
                    .WithClass("pull-right common-link common-border-link");
            iCreatePlaylistTextboxContainer.Add(iSavePlaylistButton);
            iSavePlaylistButton.Vclick += (s, e) =>
            {
                CreatePlaylist(iEditablePlaylistWidget.Items);
            };
            // Starts disabled. It is enabled only once the textbox holds text.
            iSavePlaylistButton.Disabled = true;

            iCreatePlaylistTextbox = iHandlers.HandlerOhJ.CreateTextbox(new JTextboxOptions
            {
                Confirm = false,
                Placeholder = "Playlist name",
            });

            var playlistTextboxContainer = iHandlers.Handler.CreateContainer().WithClass("create-playlist-textbox-container-inner");

            iClearContainer =
                iHandlers.Handler.CreateContainer().WithClass("create-playlist-textbox-clear common-link");

            // After each throttled edit, Clear and Save are enabled only if the name is non-empty.
            iCreatePlaylistTextbox.ThrottledChange += (s, e) =>
            {
                iClearContainer.Disabled = iCreatePlaylistTextbox.Text == string.Empty;
                iSavePlaylistButton.Disabled = iCreatePlaylistTextbox.Text == string.Empty;
            };
            
            // Enter creates a playlist only for a non-empty name, which matches the assertion in
            // CreatePlaylist.
            iCreatePlaylistTextbox.Enter += (s, e) =>
            {
                if (iCreatePlaylistTextbox.Text != string.Empty)
                {
                    CreatePlaylist(iEditablePlaylistWidget.Items);
                }
            };

            iClearContainer.Click += (s, e) =>
            {
                iCreatePlaylistTextbox.Text = "";
                iClearContainer.Disabled = iCreatePlaylistTextbox.Text == string.Empty;
                iSavePlaylistButton.Disabled = iCreatePlaylistTextbox.Text == string.Empty;
            };

            iCreatePlaylistTextboxClear = iHandlers.Handler.CreateLabel(string.Empty).WithClass("header-widget-icon icon-Close");

            iClearContainer.Add(iCreatePlaylistTextboxClear);
            playlistTextboxContainer.Add(iClearContainer);
            playlistTextboxContainer.Add(iCreatePlaylistTextbox);

            iCreatePlaylistTextboxContainer.Add(playlistTextboxContainer);

            iShuffleBtn = new LargeIconButtonWidget(iAppTab, "pull-right", "icon-Shuffle", "Shuffle");
            iQueueActionContainer.Add(iShuffleBtn);
            iRepeatBtn = new LargeIconButtonWidget(iAppTab, "pull-right", "icon-Repeat", "Repeat");
            iQueueActionContainer.Add(iRepeatBtn);

            // Edit mode is entered only when the action row is enabled and a room music watcher is
            // present.
            iQueueEditLargeIconButtonWidget.Container.Vclick += (aSender, aEventArgs) =>
            {
                if (!iQueueActionContainer.Disabled && iStandardRoomWatcherMusic != null)
                {
                    iEditablePlaylistWidget.SetEditMode(true);
                }
            };

            iQueueEditContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass("common-link");
            iQueueEditContainer.Visible = false;

            iContainer.Add(iLayout);
            iLayout.Init();
            iLayout.Top.AddClass("popup-list-playinfo-header");

            var queueEditDoneLargeIconButtonWidget = new LargeIconButtonWidget(iAppTab, string.Empty, "icon-Settings", "Done");
            queueEditDoneLargeIconButtonWidget.Container.AddClass("common-text-active");
            iQueueEditContainer.Add(queueEditDoneLargeIconButtonWidget);

            iRemoveSelectedBtn = new LargeIconButtonWidget(iAppTab, string.Empty, "icon-Checkbox-selected", "Remove");
            iRemoveSelectedBtn.Container.Disabled = true;

            iQueueEditContainer.Add(iRemoveSelectedBtn);

            var removeAllBtn = new LargeIconButtonWidget(iAppTab, "pull-right", "icon-Delete", "Remove All");
            iQueueEditContainer.Add(removeAllBtn);

            // The drag handle is destroyed even with no room, but leaving edit mode needs the
            // room's music watcher.
            queueEditDoneLargeIconButtonWidget.Container.Vclick += (s, e) =>
            {
                iEditablePlaylistWidget.DestroyDragHandle();

                if (iStandardRoomWatcherMusic != null)
                {
                    iEditablePlaylistWidget.SetEditMode(false);
                }
            };

            // Clears the local list straight away and then asks the room playlist to delete
            // everything. This needs iCurrentRoom to be set.
            removeAllBtn.Container.Vclick += (s, e) =>
            {
                iEditablePlaylistWidget.RemoveAll();
                iCurrentRoom.Playlist.DeleteAll();
            };

            iRemoveSelectedBtn.Container.Vclick += (s, e) =>
            {
                // Null entries are dropped, and no Delete request is sent when nothing is left.
                var ids = iEditablePlaylistWidget.GetSelectedDelete().Where(t => t != null);
                if (ids.Any())
                {
                    iCurrentRoom.Playlist.Delete(ids.Select(t => t.CreateIdentifier()));
                }
            };

            iLayout.Top.Add(iQueueEditContainer);
            iLayout.Top.Add(iQueueActionContainer);
            iLayout.Top.Add(iCreatePlaylistTextboxContainer);
        }

        /// <summary>
        /// Every call clears the name, disables Clear and Save, and focuses the textbox. It also
        /// highlights the Save icon when showing, and resizes the top region between 104px and
        /// 140px.
        /// </summary>
        private void ToggleCreatePlaylistTextboxVisibility(bool aVisible)
        {
            iCreatePlaylistTextboxContainer.Visible = aVisible;
            iCreatePlaylistTextbox.Text = string.Empty;
            iClearContainer.Disabled = true;
            iSavePlaylistButton.Disabled = true;
            iCreatePlaylistTextbox.Focus();

            if (aVisible)
            {
                iCreatePlaylistButton.Container.AddClass("common-text-active");
            }
            else
            {
                iCreatePlaylistButton.Container.RemoveClass("common-text-active");
            }

            if (aVisible == true)
            {
                iLayout.ResizeTop(kTopSizeExpanded);
            }
            else
            {
                iLayout.ResizeTop(kTopSizeCollapsed);
            }
        }

        /// <summary>
        /// Saves the given presets' metadata as a new playlist. The title is read before
        /// ToggleCreatePlaylistTextboxVisibility clears the textbox. The result is shown as a
        /// toast: the added-tracks message on success, or the exception message styled
        /// "common-error" on failure.
        /// </summary>
        private void CreatePlaylist(IEnumerable<IMediaPreset> aTracks)
        {
            string playlistTitle = iCreatePlaylistTextbox.Text;
            Do.Assert(playlistTitle != string.Empty);
            ToggleCreatePlaylistTextboxVisibility(false);

            // The new playlist goes at the position equal to the current playlist count. With 5
            // existing playlists it is created at index 5, after them.
            int playlistCount = iPlaylists.WatchablePlaylists.Value.Count();
            var tracks = new List<IMediaMetadata>();
            foreach (var preset in aTracks)
            {
                tracks.Add(preset.Metadata);
            }

            var commands = new List<ICommand>
                {
                new CommandCreate<IPlaylist>(iPlaylists.CreatePlaylist(tracks, playlistTitle, (uint) playlistCount))
                };

            // One create command is sent, so exactly one task is expected back.
            IEnumerable<Task> tasks = iPlaylists.CommandQueue.Send(commands);
            Do.Assert(tasks.Count() == 1);
            // The continuation runs when the task finishes. The toast is built inside
            // Network.Schedule rather than directly on the continuation.
            Task.Factory.ContinueWhenAll(tasks.ToArray(), ts =>
            {
                string error = string.Empty;
                foreach (var t in ts)
                {
                    if (t.IsFaulted)
                    {
                        iAppTab.Log.Write("Error in creating playlist: " + t.Exception.InnerException);
                        // If more than one task faulted, the last one's message would be shown.
                        // Every fault is logged.
                        error = t.Exception.InnerException.Message;
                    }
                }
                iAppTab.Network.Schedule(() =>
                {
                    string resultClass = string.IsNullOrEmpty(error) ? string.Empty : "common-error";
                    var msg = string.IsNullOrEmpty(error)
                                  ? Lib.Helper.FormatAddedTracksMessage(tracks.Count, playlistTitle)
                                  : error;
                    new ToastWidget(iAppTab.TabHandler, iAppTab.Network, iMessageContainer, msg, resultClass, Config.kToastTimeout, null, null);
                });
            });
        }

        /// <summary>
        /// Sends a reorder to the room playlist. Each dropped item becomes an identifier/metadata
        /// pair. aSource's identifier is passed first, or null when aSource is null.
        /// </summary>
        private void OnReorder(IMediaPreset aSource, IEnumerable<IDraggableListItem<IMediaPreset>> aTarget)
        {
            var target = new List<IMediaPreset>();

            foreach (var v in aTarget)
            {
                target.Add(v.Value);
            }

            IMediaPresetIdentifier aft = null;
            if (aSource != null)
            {
                aft = aSource.CreateIdentifier();
            }
            iCurrentRoom.Playlist.Reorder(aft, target.Select(p => new Tuple<IMediaPresetIdentifier, IMediaMetadata>(p.CreateIdentifier(), p.Metadata)));
        }

        /// <summary>
        /// Runs from the constructor with no room set, so the play-mode binding starts roomless.
        /// The providers get their music watcher later in SetRoom.
        /// </summary>
        private void Bind()
        {
            iPlayModeBinding = new MusicPlayModeBinding(iRepeatBtn, iShuffleBtn);
            iPlayModeBinding.SetRoom(iCurrentRoom);

            iMediaPresetSnapshotProvider = new MediaPresetSnapshotProvider();
            iMediaPresetSnapshotProviderWriter = new MediaPresetSnapshotProviderWriter();
        }

        /// <summary>
        /// Does nothing without a room music watcher. Otherwise it rebinds the read provider and
        /// drops any old Enabled binding and watcher registration. It then creates a binding that
        /// adds this widget as a current-index watcher when music becomes enabled, and removes it
        /// when music becomes disabled.
        /// </summary>
        public void BindMusic()
        {
            if (iStandardRoomWatcherMusic != null)
            {
                BindMediaPresetSnapshotProvider(iMediaPresetSnapshotProvider);

                if (iEnabledBinding != null)
                {
                    iEnabledBinding.Dispose();
                    iEnabledBinding = null;
                }

                if (iHasPlaylist)
                {
                    iStandardRoomWatcherMusic.InfoCurrentIndex.RemoveWatcher(this);
                    iHasPlaylist = false;
                }

                iEnabledBinding = new Binding<bool>(iStandardRoomWatcherMusic.Enabled, enabled =>
                {
                    if (enabled)
                    {
                        if (!iHasPlaylist)
                        {
                            iStandardRoomWatcherMusic.InfoCurrentIndex.AddWatcher(this);
                            iHasPlaylist = true;
                        }
                    }
                    else if (iHasPlaylist)
                    {
                        iStandardRoomWatcherMusic.InfoCurrentIndex.RemoveWatcher(this);
                        iHasPlaylist = false;
                    }
                });
            }
        }

        /// <summary>
        /// Every call also collapses the playlist-name row, so a half-typed name is discarded
        /// whenever the enabled state changes.
        /// </summary>
        private void ToggleQueueDisabled(bool aDisabled)
        {
            iQueueEditLargeIconButtonWidget.Container.Disabled = aDisabled;
            iShuffleBtn.Container.Disabled = aDisabled;
            iRepeatBtn.Container.Disabled = aDisabled;
            iCreatePlaylistButton.Container.Disabled = aDisabled;
            ToggleCreatePlaylistTextboxVisibility(false);
        }

        public string Id => iContainer.Id;

        public void Open()
        {
            iContainer.OpenDialog();
        }

        /// <summary>
        /// Moves the widget to another room, or to none when null. For a room named "Kitchen" the
        /// header reads "Kitchen Playlist"; null or RoomController.Empty shows "Searching for
        /// room...".
        /// </summary>
        public void SetRoom(IRoomController aCurrentRoom)
        {
            iEditablePlaylistWidget.Unbind();

            iCurrentRoom = aCurrentRoom;
            iHeaderLabel.Text = iCurrentRoom != null && iCurrentRoom != RoomController.Empty ? $"{iCurrentRoom.Name} Playlist" : "Searching for room...";

            // Must run before iStandardRoomWatcherMusic is cleared, because removing the watcher
            // goes through the old room's InfoCurrentIndex.
            UnbindMusic();

            iStandardRoomWatcherMusic = null;
            // Controls stay disabled until the list reports a non-empty, enabled state.
            ToggleQueueDisabled(true);
            if (aCurrentRoom != null)
            {
                iStandardRoomWatcherMusic = aCurrentRoom.Music;
                iMediaPresetSnapshotProviderWriter.StandardRoomWatcherMusic = iStandardRoomWatcherMusic;
                iMediaPresetSnapshotProvider.StandardRoomWatcherMusic = iStandardRoomWatcherMusic;
                // With the dialog closed, binding is left to QueueListDialogOpen.
                if (iContainer.IsOpen)
                {
                    BindMusic();
                }
            }
            iPlayModeBinding.SetRoom(aCurrentRoom);
        }

        /// <summary>
        /// Disables the controls first, then prepares the list data, then binds music so the
        /// enabled-state callback can turn them back on.
        /// </summary>
        private void QueueListDialogOpen(object sender, EventArgs e)
        {
            ToggleQueueDisabled(true);
            iEditablePlaylistWidget.InitData();
            BindMusic();
        }

        /// <summary>
        /// Unbinds before destroying the list data, so no provider writes into the destroyed list.
        /// </summary>
        private void QueueListDialogClose(object sender, EventArgs e)
        {
            UnbindMusic();
            iEditablePlaylistWidget.DestroyData();
        }

        /// <summary>
        /// Releases music bindings, the play-mode binding and the list. The room reference is
        /// dropped last.
        /// </summary>
        public void Dispose()
        {
            UnbindMusic();

            iPlayModeBinding.Dispose();
            iPlayModeBinding = null;
            iEditablePlaylistWidget.Dispose();

            if (iCurrentRoom != null)
            {
                iCurrentRoom = null;
            }
        }

        /// <summary>
        /// The Enabled binding is disposed first so its callback cannot add the watcher again after
        /// it is removed. Each step checks its own field, so calls after the first do nothing.
        /// </summary>
        private void UnbindMusic()
        {
            if (iEnabledBinding != null)
            {
                iEnabledBinding.Dispose();
                iEnabledBinding = null;
            }

            if (iHasPlaylist)
            {
                iStandardRoomWatcherMusic.InfoCurrentIndex.RemoveWatcher(this);
                iHasPlaylist = false;
            }

            if (iDataMediaPreset != null)
            {
                iDataMediaPreset.Unbind();
                iDataMediaPreset = null;
            }
        }

        /// <summary>
        /// Called when registration starts, with the current index, so the list scrolls to the
        /// playing track.
        /// </summary>
        public void ItemOpen(string aId, int aValue)
        {
            iEditablePlaylistWidget.ScrollToListIndex(aValue);
        }

        /// <summary>
        /// Moves the list's current-track marker to the new index.
        /// </summary>
        public void ItemUpdate(string aId, int aValue, int aPrevious)
        {
            iEditablePlaylistWidget.CurrentIndex = aValue;
        }
        
        public void ItemClose(string aId, int aValue)
        {
            return;
        }
    }
}

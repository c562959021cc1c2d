/*
 * Shows one playlist in an editable list and turns the user's edits into commands for the
 * playlists controller. Edits include renaming it, dragging tracks into a new order, deleting
 * selected tracks and deleting the whole playlist. Each edit builds a changed copy of the held
 * IPlaylist and sends one update or delete command through the controller's command queue. When
 * the returned tasks finish, failures are logged and UI updates are scheduled on the watchable
 * thread, guarded by a disposed flag. Snapshots from the snapshot provider feed the
 * EditablePlaylistWidget. An overlay appears when the playlist's UpdateId no longer matches the
 * one recorded after this view's own last edit.
 */
namespace Peldevio.KazooLib.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using telreRen;
    using ohLog;
    using CyreTro.Os.App;
    using CyreTro.Os.Runner;
    using CyreTro.Av;
    using CyreTro.Av.Topology2;
    using CyreTro.Registry;
    using CyreTro.Org;
    using Peldevio.KazooLib.Lib;
    using Peldevio.KazooLib.Providers;
    using Peldevio.KazooLib.Views.CommonView;
    using Peldevio.KazooLib.Views.ContentView;
    using Peldevio.KazooLib.Widgets;
    using Peldevio.KazooLib.Views.ContentItemView;

    /// <summary>
    /// Owns the header view, the editable list widget and two overlays. Its Dispose must run once
    /// to drop the favourites subscription and the playlists watcher.
    /// </summary>
    public class EditablePlaylistView : IDisposable
    {
        private readonly IPlaylistsController iPlaylists;
        private readonly IMediaDatum iMediaDatum;
        private readonly ITagManager iTagManager;
        private readonly ILog iLog;
        private readonly IDisposable iWatcherPlaylists;
        private readonly IWatchableThread iWatchableThread;
        private readonly TabHandlers iTabHandlers;
        private readonly AppTab iAppTab;
        private readonly JScroller iScroller;
        private readonly ISnapshotProvider<IMediaDatum> iSnapshotProvider;
        private readonly IProxyMediaEndpoint iProxyMediaEndpoint;
        private readonly IWatchable<IRoomController> iWatchableCurrentRoom;
        private readonly Action<IMediaDatum> iShowMetadata;
        private readonly BrowseInfoView iView;
        private readonly IListSelectionManager iSelectionManager;
        private readonly IContainerControl iToastContainer;
        private readonly IMediaEndpointFavouritesManager iFavouritesManager;

        /// <summary>
        /// Last known playlist; every edit copies from it. It is replaced when a snapshot arrives
        /// with a different UpdateId and after a title save completes.
        /// </summary>
        private IPlaylist iPlaylist;
        private IContainerControl iModifiedOverlay;
        private IContainerControl iErrorOverlay;
        private ILabelControl iErrorLabel;
        private SpinnerWidget iLoader;

        private EditablePlaylistWidget<IMediaDatum> iEditablePlaylistWidget;
        /// <summary>
        /// Checked inside scheduled callbacks, because a command can finish after the view has been
        /// disposed; its overlays and widget must not be touched then.
        /// </summary>
        private bool iDisposed;

        private IPlaylistSizes iPlaylistSizes;

        /// <summary>
        /// Most recent snapshot; null until the first UpdateSnapshot call, which also uses that
        /// null to detect the first binding.
        /// </summary>
        private IWatchableSnapshot<IMediaDatum> iSnapshot;
        /// <summary>
        /// UpdateId recorded after this view's own commands complete. While it equals
        /// iPlaylist.UpdateId the modified overlay stays hidden.
        /// </summary>
        private string iLastUpdateId;

        public EditablePlaylistView(
            AppTab aAppTab,
            IWatchable<IRoomController> aWatchableCurrentRoom,
            IProxyMediaEndpoint aProxyMediaEndpoint,
            IMediaDatum aMediaDatum,
            string aDefaultTitle,
            uint aImageSize,
            uint aNoImageSize,
            IPlaylistsController aPlaylists,
            ISnapshotProvider<IMediaDatum> aSnapshotProvider,
            JScroller aScroller,
            Action<IMediaDatum> aShowMetadata,
            IContainerControl aToastContainer,
            IMediaEndpointFavouritesManager aFavouritesManager)
        {
            this.iAppTab = aAppTab;
            this.iTabHandlers = aAppTab.TabHandler;
            this.iProxyMediaEndpoint = aProxyMediaEndpoint;
            this.iSnapshotProvider = aSnapshotProvider;
            this.iWatchableCurrentRoom = aWatchableCurrentRoom;
            this.iScroller = aScroller;
            this.iShowMetadata = aShowMetadata;
            this.iPlaylists = aPlaylists;
            this.iPlaylistSizes = new EditablePlaylistSizes();
            this.iToastContainer = aToastContainer;
            this.iWatchableThread = aAppTab.Network;
            this.iMediaDatum = aMediaDatum;
            this.iFavouritesManager = aFavouritesManager;

            // Both the playlist and the baseline UpdateId are taken from the controller up front,
            // so the overlay starts hidden.
            this.iPlaylist = iPlaylists.GetPlaylist(this.iMediaDatum);
            this.iLastUpdateId = this.iPlaylist.UpdateId;

            // Shared by every PlaylistItemInnerControl built by the widget's inner-control
            // factory.
            this.iSelectionManager = new SingleItemListSelectionManager();

            // Unsubscribed in Dispose; the handler rebinds the widget, so it relies on the widget
            // created below.
            this.iFavouritesManager.EventFavouritesChanged += FavouritesChanged;

            // The content area is an adapter over the scroller; disposing that adapter disposes
            // this whole view.
            this.iView = new BrowseInfoView(aAppTab,
                                            new ScrollerViewAdapter(aScroller, this, aAppTab.TabHandler.Handler.CreateContainer()),
                                            aWatchableCurrentRoom,
                                            aProxyMediaEndpoint,
                                            aMediaDatum,
                                            aDefaultTitle,
                                            aImageSize,
                                            aNoImageSize,
                                            aPlaylists,
                                            true,
                                            this.iFavouritesManager,
                                            aScroller,
                                            iShowMetadata);
            this.iView.RemoveClass("full-height");
            this.iView.AddClass("view-editable-playlist border-bottom");
            // Stays disabled until the widget reports its enabled state through the state callback
            // set up in CreatePlaylistControl.
            this.iView.Header.EditControlsEnabled = false;

            // Must run before ShowEditControls and Bind, since their callbacks call straight into
            // iEditablePlaylistWidget.
            this.CreatePlaylistControl();

            Do.Assert(aProxyMediaEndpoint is PlaylistsMediaEndpoint);

            // Routes the header's edit toggle, title save, delete-tracks and delete-playlist
            // actions to the private handlers below.
            this.iView.Header.ShowEditControls(
                (aEditMode) => this.EditModeChanged(aEditMode),
                (aNewTitle) => this.SaveTitle(aNewTitle),
                () => this.DeleteSelectedTracksClicked(),
                () => this.DeleteContainerClicked());
            this.iTagManager = aAppTab.Network.TagManager;
            this.iLog = aAppTab.Log;

            // Hidden until UpdateModifiedOverlay finds an UpdateId change while this view is the
            // controller's current editing view.
            this.iModifiedOverlay = aAppTab.TabHandler.Handler.CreateContainer().WithClass("modified-overlay");
            ILabelControl label = aAppTab.TabHandler.Handler.CreateLabel("Someone else has modified this item!").WithClass("common-text");

            this.iModifiedOverlay.Add(label);
            this.iModifiedOverlay.Visible = false;
            this.iView.HeaderContainer.Add(this.iModifiedOverlay);

            this.iErrorOverlay = aAppTab.TabHandler.Handler.CreateContainer().WithClass("error-overlay");
            // Starts with an empty text; UpdateErrorOverlay sets the text and shows the overlay
            // only for a non-empty message.
            this.iErrorLabel = aAppTab.TabHandler.Handler.CreateLabel(string.Empty).WithClass("common-error");
            this.iErrorOverlay.Add(this.iErrorLabel);
            this.iErrorOverlay.Visible = false;
            this.iView.HeaderContainer.Add(this.iErrorOverlay);

            // The watcher recomputes the overlay only; it does not reread iPlaylist.
            this.iWatcherPlaylists = this.iPlaylists.WatchablePlaylists.CreateWatcher((aUpdatedPlaylists) => 
                {
                    this.UpdateModifiedOverlay(); // follows changes from edits made in other tabs
                } );

            // Registering the callback supplies each snapshot to UpdateSnapshot, which decides
            // whether the widget needs rebinding.
            this.iSnapshotProvider.Bind(aSnapshot => this.UpdateSnapshot(aSnapshot));

            // The view starts outside edit mode; EditModeChanged claims the slot when editing
            // begins.
            this.iPlaylists.CurrentEditingView = null;
        }

        /// <summary>
        /// Rebinds the widget to the stored snapshot whenever the favourites manager raises its
        /// change event.
        /// </summary>
        private void FavouritesChanged(object sender, EventArgs args)
        {
            this.iEditablePlaylistWidget.SetDataProvider(iSnapshot);
        }

        /// <summary>
        /// Rebinds the widget only when needed: the playlist lookup fails, this is the first
        /// snapshot, or the playlist's UpdateId has changed. Example: first call with iSnapshot
        /// null binds; a later call with the same UpdateId only stores the new snapshot.
        /// </summary>
        private void UpdateSnapshot(IWatchableSnapshot<IMediaDatum> aSnapshot)
        {
            var updatedPlaylist = this.iPlaylists.GetPlaylist(this.iMediaDatum);
            if (updatedPlaylist == null
                || this.iSnapshot == null
                || updatedPlaylist.UpdateId != this.iPlaylist.UpdateId)
            {
                // A failed lookup keeps the previous iPlaylist, so later edits still have a
                // playlist to copy.
                if (updatedPlaylist != null)
                {
                    this.iPlaylist = updatedPlaylist;
                }
                this.iEditablePlaylistWidget.SetDataProvider(aSnapshot);
            }

            this.UpdateModifiedOverlay(); // respond to changes made in this tab
            // Stored last, so the null test above still sees the previous value on the first call.
            this.iSnapshot = aSnapshot;
        }

        public IView View
        {
            get
            {
                return this.iView;
            }
        }

        /// <summary>
        /// Builds the list widget and passes it callbacks. The callbacks cover rebinding on edit
        /// mode, the selection badge, header enabling, track moves, and factories for list items
        /// and their inner controls.
        /// </summary>
        private void CreatePlaylistControl()
        {
            iEditablePlaylistWidget = new EditablePlaylistWidget<IMediaDatum>(
                this.iAppTab,
                this.iScroller,
                this.iPlaylistSizes,
                new MediaDatumGroupableListItem(iAppTab.Network.TagManager),
                (editMode, bind) =>
                    {
                        // The widget asks for a rebind, for example when edit mode toggles; the
                        // last stored snapshot is given back to it.
                        if (bind)
                        {
                            this.iEditablePlaylistWidget.SetDataProvider(iSnapshot);
                        }
                    },
                (selected) =>
                    {
                        // A positive count shows that count as the delete button's badge and
                        // enables the button; zero clears the badge and disables it.
                        if (selected > 0)
                        {
                            this.iView.Header.DeleteSelectedTracksButton.Badge = selected.ToString();
                            this.iView.Header.DeleteSelectedTracksButton.Container.Disabled = false;
                        }
                        else
                        {
                            this.iView.Header.DeleteSelectedTracksButton.Badge = string.Empty;
                            this.iView.Header.DeleteSelectedTracksButton.Container.Disabled = true;
                        }
                    },
                (state) =>
                    {
                        // Edit controls work in any state except Disabled, but play controls only
                        // in the fully Enabled state.
                        this.iView.Header.EditControlsEnabled = (state != EPlaylistEnabledState.Disabled);
                        this.iView.Header.PlayControlsEnabled = (state == EPlaylistEnabledState.Enabled);
                    },
                (source, target) =>
                    {
                        // Move tracks

                        var tracks = new List<ITrack>(this.iPlaylist.Tracks);
                        
                        // sourceIndex is the position of the item the dragged tracks are dropped
                        // after; a null source leaves -1, so they go to the front.
                        int sourceIndex = -1;
                        if (source != null)
                        {
                            var trackItem = iPlaylists.GetTrack(source, this.iPlaylist);
                            sourceIndex = tracks.IndexOf(trackItem);
                        }

                        // Each target track is removed and reinserted just after the anchor, and
                        // the anchor then advances so the targets keep their order. Example:
                        // [A,B,C,D], source A, targets [C,D] gives [A,C,B,D] and then [A,C,D,B].
                        foreach (var track in target)
                        {
                            var trackItem = iPlaylists.GetTrack(track.Value, this.iPlaylist);
                            var index = tracks.IndexOf(trackItem);
                            tracks.Remove(trackItem);

                            // Removing a track at or before the anchor shifts the anchor left by
                            // one. Example: [A,B,C,D], source D at 3, target A at 0: after removal
                            // D sits at 2, so A is inserted at 3, giving [B,C,D,A].
                            if (index <= sourceIndex)
                            {
                                --sourceIndex;
                            }

                            tracks.Insert(sourceIndex + 1, trackItem);
                            ++sourceIndex;
                        }

                        // Positions are renumbered 0..n-1 in the new order, on copies of the
                        // tracks.
                        var newTracks = new List<ITrack>();
                        uint position = 0;
                        foreach(var track in tracks)
                        {
                            newTracks.Add(new Track(track) { Position = position });
                            position++;
                        }

                        // The copy keeps all other playlist data and swaps in only the reordered
                        // track list.
                        IPlaylist editedPlaylist = new Playlist(this.iPlaylist) { Tracks = newTracks };

                        var commands = new List<ICommand>()
                        {
                            new CommandUpdate<IPlaylist>(editedPlaylist)
                        };
                        var tasks = iPlaylists.CommandQueue.Send(commands);

                        // Runs after every queued task has finished. Every fault is logged with
                        // its inner exception, but the user sees one generic message.
                        Task.Factory.ContinueWhenAll(tasks.ToArray(), ts =>
                            {
                                string errorMessage = string.Empty;
                                foreach (var t in ts)
                                {
                                    if (t.IsFaulted)
                                    {
                                        var message = "Error moving tracks: {0}";
                                        this.iLog.Write(string.Format(message, t.Exception.InnerException));
                                        errorMessage = "Operation failed. If this problem persists please report to Peldevio";
                                    }
                                }

                                // UI state is touched only through the watchable thread.
                                this.iWatchableThread.Schedule(
                                    () =>
                                        {
                                            if (!iDisposed)
                                            {
                                                // Recording the controller's new UpdateId marks this
                                                // view's own change as seen, so the modified overlay
                                                // does not fire for it.
                                                this.iLastUpdateId = this.iPlaylists.GetPlaylist(this.iMediaDatum).UpdateId;
                                                this.UpdateModifiedOverlay();
                                                this.UpdateErrorOverlay(errorMessage);
                                            }
                                        });
                            });
                    },
                (datum, valuegroup) =>
                    {
                        return new DraggableTrack(datum, iEditablePlaylistWidget, iPlaylistSizes, valuegroup);
                    },
                () =>
                    {
                        return new PlaylistItemInnerControl(iAppTab, iProxyMediaEndpoint, iWatchableCurrentRoom, iSelectionManager, iPlaylists, iFavouritesManager, iScroller, iShowMetadata);
                    });
        }

        /// <summary>
        /// An empty or null message hides the overlay, which is how EditModeChanged and successful
        /// commands clear old errors.
        /// </summary>
        private void UpdateErrorOverlay(string aMessage)
        {
            this.iErrorLabel.Text = aMessage;
            this.iErrorOverlay.Visible = !string.IsNullOrEmpty(aMessage);
        }

        /// <summary>
        /// Removes the tracks the widget reports as selected for deletion. Tracks the controller
        /// cannot match in the current playlist are skipped.
        /// </summary>
        private void DeleteSelectedTracksClicked()
        {
            // de-index the deltete tracks
            List<IMediaDatum> toDelete = iEditablePlaylistWidget.GetSelectedDelete();

            var tracks = new List<ITrack>(this.iPlaylist.Tracks);

            foreach(var track in toDelete)
            {
                var item = iPlaylists.GetTrack(track, this.iPlaylist);
                if (item != null)
                {
                    tracks.Remove(item);
                }
            }

            IPlaylist editedPlaylist = new Playlist(this.iPlaylist) { Tracks = tracks };

            var commands = new List<ICommand>()
            {
                new CommandUpdate<IPlaylist>(editedPlaylist)
            };
            var tasks = iPlaylists.CommandQueue.Send(commands);

            // Handled like a move, except that the widget is also rebound to the stored snapshot
            // so removed rows disappear.
            Task.Factory.ContinueWhenAll(tasks.ToArray(), ts =>
                {
                    string errorMessage = string.Empty;
                    foreach (var t in ts)
                    {
                        if (t.IsFaulted)
                        {
                            var message = "Error deleting tracks: {0}";
                            this.iLog.Write(string.Format(message, t.Exception.InnerException));
                            errorMessage = "Operation failed. If this problem persists please report to Peldevio";
                        }
                    }

                    this.iWatchableThread.Schedule(
                        () =>
                            {
                                if (!iDisposed)
                                {
                                    this.iLastUpdateId = this.iPlaylists.GetPlaylist(this.iMediaDatum).UpdateId;
                                    this.UpdateModifiedOverlay();
                                    this.UpdateErrorOverlay(errorMessage);
                                    this.iEditablePlaylistWidget.SetDataProvider(this.iSnapshot);
                                }
                            });
                });
        }

        /// <summary>
        /// Leaves edit mode and hides the view, then shows a spinner until DeletePlaylist's
        /// completion removes it.
        /// </summary>
        private void DeleteContainerClicked()
        {
            this.iPlaylists.CurrentEditingView = null;
            this.iView.Visible = false;

            this.iLoader = new SpinnerWidget(iTabHandlers, "spinner-lg", true);
            this.iView.HeaderContainer.Add(iLoader);

            DeletePlaylist();
        }

        /// <summary>
        /// Shown only when both hold: the held playlist's UpdateId differs from the one recorded
        /// after this view's last edit, and this view is the controller's current editing view.
        /// Example: after its own edit both ids match and the overlay hides.
        /// </summary>
        private void UpdateModifiedOverlay()
        {
            this.iModifiedOverlay.Visible = this.iPlaylist.UpdateId != this.iLastUpdateId && this.iPlaylists.CurrentEditingView == this;
        }

        /// <summary>
        /// Only one view can be the controller's current editing view; leaving edit mode clears it.
        /// Any visible error is cleared as well.
        /// </summary>
        private void EditModeChanged(bool aEditMode)
        {
            if (aEditMode)
            {
                this.iPlaylists.CurrentEditingView = this;
            }
            else 
            {
                this.iPlaylists.CurrentEditingView = null;
            }

            this.iEditablePlaylistWidget.SetEditMode(aEditMode);
            this.UpdateErrorOverlay(string.Empty);
        }

        /// <summary>
        /// iPlaylist takes the renamed copy at once, before the command is sent; once the command
        /// completes it is reread from the controller along with its UpdateId.
        /// </summary>
        private void SaveTitle(string aNewTitle)
        {
            this.iPlaylist = new Playlist(this.iPlaylist) { MediaDatum = CreateNewMediadatum(aNewTitle) };

            var commands = new List<ICommand>()
            {
                new CommandUpdate<IPlaylist>(this.iPlaylist)
            };
            var tasks = iPlaylists.CommandQueue.Send(commands);
            // The continuation below assumes the queue returned exactly one task for the single
            // command.
            Do.Assert(tasks.Count() == 1);

            Task.Factory.ContinueWhenAll(tasks.ToArray(), ts =>
                {
                    string errorMessage = string.Empty;
                    foreach (var t in ts)
                    {
                        if (t.IsFaulted)
                        {
                            var message = "Error editing playlist: {0}";
                            this.iLog.Write(string.Format(message, t.Exception.InnerException));
                            errorMessage = "Operation failed. If this problem persists please report to Peldevio";
                        }
                    }

                    this.iWatchableThread.Schedule(
                        () =>
                            {
                                if (!iDisposed)
                                {
                                    this.iPlaylist = this.iPlaylists.GetPlaylist(this.iMediaDatum);
                                    this.iLastUpdateId = this.iPlaylist.UpdateId;
                                    this.UpdateModifiedOverlay();
                                    this.UpdateErrorOverlay(errorMessage);
                                }
                            });
                });
        }

        /// <summary>
        /// Sends one delete command for the held playlist. On completion it removes the spinner,
        /// shows the view again and posts the error text.
        /// </summary>
        private void DeletePlaylist()
        {
            var commands = new List<ICommand>()
            {
                new CommandDelete<IPlaylist>(this.iPlaylist)
            };
            var tasks = iPlaylists.CommandQueue.Send(commands);
            Do.Assert(tasks.Count() == 1);

            Task.Factory.ContinueWhenAll(tasks.ToArray(), ts =>
                {
                    string errorMessage = string.Empty;
                    foreach (var t in ts)
                    {
                        if (t.IsFaulted)
                        {
                            var message = "Error deleting playlist: {0}";
                            this.iLog.Write(string.Format(message, t.Exception.InnerException));
                            errorMessage = "Operation failed. If this problem persists please report to Peldevio";
                        }
                    }
    
                    this.iWatchableThread.Schedule(
                        () =>
                            {
                                if (!iDisposed)
                                {
                                    if (this.iLoader != null)
                                    {
                                        Helper.FindAndRemoveChild(this.iView.HeaderContainer, iLoader);
                                        this.iLoader = null;
                                    }
                                    this.iView.Visible = true;

                                    this.UpdateErrorOverlay(errorMessage);

                                    // The toast appears only on success, using the title tag of
                                    // the playlist copy still held here.
                                    if (string.IsNullOrEmpty(errorMessage))
                                    {
                                        new ToastWidget(iAppTab.TabHandler, iAppTab.Network, iToastContainer,
                                            string.Format("Deleted '{0}'.", this.iPlaylist.MediaDatum[iAppTab.Network.TagManager.Playlist.Title].Value),
                                            "", Config.kToastTimeout, null, null);
                                    }
                                }
                            });
                });
        }

        /// <summary>
        /// Builds a new datum with the same id and types. It copies every tag unchanged except the
        /// container title, playlist-title and playlist title keys, which all get the new title.
        /// </summary>
        private IMediaDatum CreateNewMediadatum(string aNewTitle)
        {
            var newDatum = new MediaDatum(this.iMediaDatum.Id, iMediaDatum.Type.ToArray());
            foreach (var i in this.iMediaDatum)
            {
                var value = i.Value;
                if (i.Key == this.iTagManager.Container.Title || i.Key == this.iTagManager.Playlist.PlaylistTitle || i.Key == this.iTagManager.Playlist.Title)
                {
                    value = new MediaValue(aNewTitle);
                }

                newDatum.Add(i.Key, value);
            }

            return newDatum;
        }

        /// <summary>
        /// Asserts a single call, then releases the favourites handler, the playlists watcher and
        /// the widget. Pending command callbacks still run but do nothing once iDisposed is set.
        /// </summary>
        public void Dispose()
        {
            Do.Assert(!iDisposed);
            iDisposed = true;

            this.iFavouritesManager.EventFavouritesChanged -= FavouritesChanged;
            this.iWatcherPlaylists.Dispose();
            this.iEditablePlaylistWidget.Dispose();
        }

        /// <summary>
        /// Gives BrowseInfoView a view interface backed by the shared scroller. Most members pass
        /// straight through to the scroller, but Id comes from a separate container created for
        /// this purpose.
        /// </summary>
        class ScrollerViewAdapter : ContentView.IView
        {
            private readonly JScroller iScroller;
            private readonly EditablePlaylistView iView;
            private readonly IContainerControl iContainer;
            private bool iDisposed;

            public ScrollerViewAdapter(JScroller aScroller, EditablePlaylistView aView, IContainerControl aContainer)
            {
                this.iScroller = aScroller;
                this.iView = aView;
                this.iContainer = aContainer;
            }

            public void Refresh()
            {
                this.iScroller.Refresh();
            }

            public int ScrollPosition
            {
                get
                {
                    return this.iScroller.Position;
                }

                set
                {
                    this.iScroller.Position = value;
                }
            }

            public void PreserveScrollPositionBeforeHide()
            {
            }

            public void AddClass(params string[] aClasses)
            {
                this.iScroller.AddClass(aClasses);
            }

            public bool Disabled
            {
                get
                {
                    return this.iScroller.Disabled;
                }

                set
                {
                    this.iScroller.Disabled = value;
                }
            }

            public uint FadeIn
            {
                get
                {
                    return this.iScroller.FadeIn;
                }

                set
                {
                    this.iScroller.FadeIn = value;
                }
            }

            public uint FadeOut
            {
                get
                {
                    return this.iScroller.FadeOut;
                }

                set
                {
                    this.iScroller.FadeOut = value;
                }
            }

            public void RemoveClass(params string[] aClasses)
            {
                this.iScroller.RemoveClass(aClasses);
            }

            public bool Visible
            {
                get
                {
                    return this.iScroller.Visible;
                }

                set
                {
                    this.iScroller.Visible = value;
                }
            }

            public string Id
            {
                get
                {
                    return this.iContainer.Id;
                }
            }

            /// <summary>
            /// Disposing the adapter disposes the owning EditablePlaylistView; a second call fails
            /// the assertion.
            /// </summary>
            public void Dispose()
            {
                Do.Assert(!iDisposed);
                iDisposed = true;

                this.iView.Dispose();
            }
        }

        /// <summary>
        /// List-item state for one track in the editable list. It holds position, grouping, sorting
        /// and selection values set by the widget, plus a display type that decides its height.
        /// </summary>
        private class DraggableTrack : IDraggableListItem<IMediaDatum>, IDisposable
        {
            private readonly IMediaDatum iMediaDatum;
            private readonly EditablePlaylistWidget<IMediaDatum> iEditablePlaylistWidget;
            private readonly IPlaylistSizes iPlaylistSizes;
            private DraggableListItemType iMediaPresetDisplayType;
            private int iYPosition;
            private int iGroupIndex;
            private int iListIndex;
            private bool iIsSort;
            private bool iSelected;
            private bool iDisposed;
            private IEnumerable<IMediaDatum> iValueGroup;
            private string iSubtitle;

            public DraggableTrack(IMediaDatum aMediaDatum,
                                  EditablePlaylistWidget<IMediaDatum> aEditablePlaylistWidget,
                                  IPlaylistSizes aPlaylistSizes, IEnumerable<IMediaDatum> aValueGroup)
            {
                this.iDisposed = false;
                this.iEditablePlaylistWidget = aEditablePlaylistWidget;
                this.iMediaDatum = aMediaDatum;
                this.iPlaylistSizes = aPlaylistSizes;
                this.iMediaPresetDisplayType = DraggableListItemType.TRACK;
                this.iValueGroup = aValueGroup;
            }

            public IEnumerable<IMediaDatum> ValueGroup
            {
                get
                {
                    return iValueGroup;
                }
            }

            public IMediaDatum Value
            {
                get
                {
                    return this.iMediaDatum;
                }
            }

            public int YPosition
            {
                get
                {
                    return this.iYPosition;
                }
                set
                {
                    this.iYPosition = value;
                }
            }

            public string Subtitle
            {
                get
                {
                    return iSubtitle;
                }
                set
                {
                    iSubtitle = value;
                }
            }        

            /// <summary>
            /// One-based: the first item in the widget's list returns 1, and a datum not in the
            /// list returns 0.
            /// </summary>
            public int Index
            {
                get
                {
                    return this.iEditablePlaylistWidget.Items.IndexOf(this.iMediaDatum)+1;
                }
            }

            /// <summary>
            /// Bottom edge of the item: YPosition plus the height from the current display type.
            /// </summary>
            public int YEndPosition
            {
                get
                {
                    return this.iYPosition + this.ItemHeight;
                }
            }

            public int GroupIndex
            {
                get { return iGroupIndex; }
                set { iGroupIndex = value; }
            }

            public bool IsSorting
            {
                get
                {
                    return this.iIsSort;
                }
                set
                {
                    this.iIsSort = value;
                }
            }

            public int ListIndex
            {
                get { return iListIndex; }
                set { iListIndex = value; }
            }

            /// <summary>
            /// HEADER and SINGLETRACK use the album height, TRACK and LASTTRACK use the track
            /// height, and any other type has zero height.
            /// </summary>
            public virtual int ItemHeight
            {
                get
                {
                    switch (this.iMediaPresetDisplayType)
                    {
                        case DraggableListItemType.HEADER:
                            return this.iPlaylistSizes.PlaylistAlbumHeight;
                        case DraggableListItemType.SINGLETRACK:
                            return this.iPlaylistSizes.PlaylistAlbumHeight;
                        case DraggableListItemType.TRACK:
                            return this.iPlaylistSizes.PlaylistTrackHeight;
                        case DraggableListItemType.LASTTRACK:
                            return this.iPlaylistSizes.PlaylistTrackHeight;
                        default:
                            return 0;
                    }
                }
            }

            public DraggableListItemType MediaPresetDisplayType
            {
                get
                {
                    return this.iMediaPresetDisplayType;
                }
                set
                {
                    this.iMediaPresetDisplayType = value;
                }
            }

            /// <summary>
            /// A second call throws ObjectDisposedException instead of being ignored.
            /// </summary>
            public void Dispose()
            {
                if (this.iDisposed)
                {
                    throw new ObjectDisposedException("Double dispose of MediaPresetWrapper");
                }

                this.iDisposed = true;
            }

            public void ItemClicked()
            {
            }

            public bool Selected
            {
                get
                {
                    return this.iSelected;
                }
                set
                {
                    this.iSelected = value;
                }
            }
        }
    }
}

/*
 * Supplies draggable rows for a preset or queue list made of normal rows and header rows, and
 * tracks which rows are selected in edit mode. Every view it creates is kept in iItems so mode
 * changes, spinners and selection resets can be pushed to all existing rows. A click either
 * activates the row's item or, in edit mode, toggles its selection. Non-header selections are kept
 * in SelectedTracks keyed by ListIndex, while header selections only set the flag and call the
 * header callbacks.
 */
using System;
using System.Collections.Generic;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Providers;
using Peldevio.KazooLib.Views.CommonView;
using CyreTro.Org;
using CyreTro.Os.App;


namespace Peldevio.KazooLib.Views.ControlProviders
{
    class PresetListItemControlProvider<T> : IDynamicListControlProvider<IQueueListItemPresetView<T>, IDraggableListItem<T>>,
        IDynamicListGroupControlProvider<IQueueListItemPresetView<T>, IDraggableListItem<T>>
    {
        /// <summary>
        /// Holds every view built by CreateBlankItem; SetEditMode, ClearSelectedTracks,
        /// ShowSpinner, SelectTrack and UnselectTrack loop over it to reach rows by their item's
        /// ListIndex.
        /// </summary>
        private List<IQueueListItemPresetView<T>> iItems;
        /// <summary>
        /// Called with the selection dictionary, the item and true when a non-header item is added,
        /// or false when it is removed; it runs after the dictionary has changed.
        /// </summary>
        private Action<Dictionary<uint, IDraggableListItem<T>>, IDraggableListItem<T>, bool> iSelected;
        private Action<Dictionary<uint, IDraggableListItem<T>>, IDraggableListItem<T>> iHeaderSelected;
        private Action<Dictionary<uint, IDraggableListItem<T>>, IDraggableListItem<T>> iHeaderUnselected;
        /// <summary>
        /// Maps ListIndex to the selected non-header item; header rows never enter it. The same
        /// instance goes to every callback, so listeners see later changes.
        /// </summary>
        private Dictionary<uint, IDraggableListItem<T>> iSelectedTracks;

        private AppTab iAppTab;
        /// <summary>
        /// Starts false; SetEditMode changes it and UpdateItem reapplies it to each filled row.
        /// </summary>
        private bool iEditMode;
        private int[] iControlHeights;
        private IContainerControl iDragBoundsContainer;
        private Action<IQueueListItemPresetView<T>> iDragStart;
        private Action<IQueueListItemPresetView<T>> iDragEnd;
        private Action<IQueueListItemPresetView<T>> iCanDrop;
        private Action<IQueueListItemPresetView<T>> iDragCancel;
        private Func<IInnerControl<T>> iInnerControlFactory;
        /// <summary>
        /// While true, clicks and UpdateItem are ignored.
        /// </summary>
        private bool iSnapshotDisposed;

        public PresetListItemControlProvider(AppTab aAppTab, int[] aControlHeights, IContainerControl aDragBoundsContainer,
            Action<Dictionary<uint, IDraggableListItem<T>>, IDraggableListItem<T>, bool> aSelected,
            Action<Dictionary<uint, IDraggableListItem<T>>, IDraggableListItem<T>> aHeaderSelected, Action<Dictionary<uint, IDraggableListItem<T>>, IDraggableListItem<T>> aHeaderUnselected,
            Action<IQueueListItemPresetView<T>> aDragStart, Action<IQueueListItemPresetView<T>> aDragEnd,
            Action<IQueueListItemPresetView<T>> aCanDrop, Action<IQueueListItemPresetView<T>> aDragCancel, 
            Func<IInnerControl<T>> aInnerControlFactory)
        {
            iAppTab = aAppTab;
            iControlHeights = aControlHeights;
            iDragBoundsContainer = aDragBoundsContainer;
            iEditMode = false;
            iSelected = aSelected;
            iHeaderSelected = aHeaderSelected;
            iHeaderUnselected = aHeaderUnselected;
            iItems = new List<IQueueListItemPresetView<T>>();
            iSelectedTracks = new Dictionary<uint, IDraggableListItem<T>>();
            iDragStart = aDragStart;
            iDragEnd = aDragEnd;
            iCanDrop = aCanDrop;
            iDragCancel = aDragCancel;
            iInnerControlFactory = aInnerControlFactory;
        }

        public bool SnapshotDisposed
        {
            get
            {
                return iSnapshotDisposed;
            }
            set
            {
                iSnapshotDisposed = value;
            }
        }

        #region IDynamicListControlProvider Members

        public IQueueListItemPresetView<T> CreateBlankItem(int aRingIndex)
        {
            // Each drag handler checks its callback for null, so any of the four may be omitted.
            // DragMove goes to iCanDrop on every move.
            var navwidget = new QueueListItemPresetView<T>(iAppTab, iDragBoundsContainer, iInnerControlFactory);
            navwidget.Container.DragStart += (s, e) => {
                if (iDragStart != null) {
                    iDragStart (navwidget);
                }
            };
            navwidget.Container.DragMove += (s, e) => {
                if (iCanDrop != null) {
                    iCanDrop (navwidget);
                }
            };
            navwidget.Container.DragEnd += (s, e) => {
                if (iDragEnd != null) {
                    iDragEnd (navwidget);
                }
            };
            navwidget.Container.DragCancel += (s, e) => {
                if (iDragCancel != null) {
                    iDragCancel (navwidget);
                }
            };
            // Clicks are wired once per view, at creation; the handler reads the view's current
            // MediaPresetWrapper on each click, so it follows whatever item UpdateItem last set.
            HandleClick(navwidget);
            iItems.Add(navwidget);
            return navwidget;
        }

        public void SetEditMode(bool aEditMode)
        {
            iEditMode = aEditMode;
            // Only views that already exist are changed here; views created later get the mode
            // when UpdateItem fills them.
            foreach (IQueueListItemPresetView<T> view in iItems)
            {
                view.SetEditMode(aEditMode);
            }
        }

        public int[] ControlHeights
        {
            get
            {
                return iControlHeights;
            }
        }

        public void ClearSelectedTracks()
        {
            // Every created view is reset before the dictionary is emptied, whether or not it
            // shows a selected item; no selection callbacks are raised.
            foreach (IQueueListItemPresetView<T> view in iItems)
            {
                view.DeleteInProgress = false;
                view.ShowSpinner(false, true, false);
                view.Selected = false;
            }
            iSelectedTracks.Clear();
        }

        public void ShowSpinner(uint aIndex, bool aDeleting, bool aShowHeaderSpinner)
        {
            foreach (IQueueListItemPresetView<T> view in iItems)
            {
                // Rows with no content are skipped. Every row with content has sorting disabled,
                // and only the row at aIndex shows the spinner. Example: with rows at ListIndex 3
                // and 4 and aIndex 4, both lose sorting and only row 4 shows a spinner.
                if (view.MediaPresetWrapper != null)
                {
                    if (view.MediaPresetWrapper.ListIndex == aIndex)
                    {
                        view.ShowSpinner(true, aDeleting, aShowHeaderSpinner);
                    }
                    view.DisableSort();
                }
            }
        }

        /// <summary>
        /// Like UnselectTrack this skips rows with no content. It leaves SelectedTracks unchanged.
        /// </summary>
        public void SelectTrack(uint aIndex)
        {
            foreach (IQueueListItemPresetView<T> view in iItems)
            {
                if (view.MediaPresetWrapper != null && view.MediaPresetWrapper.ListIndex == aIndex)
                {
                    // A header's wrapper flag is left as it is and only the view is marked; the
                    // loop stops at the first matching row.
                    if (view.MediaPresetWrapper.MediaPresetDisplayType != DraggableListItemType.HEADER)
                    {
                        view.MediaPresetWrapper.Selected = true;
                    }
                    view.Selected = true;
                    break;
                }
            }
        }

        public void UnselectTrack(uint aIndex)
        {
            foreach (IQueueListItemPresetView<T> view in iItems)
            {
                if (view.MediaPresetWrapper != null && view.MediaPresetWrapper.ListIndex == aIndex)
                {
                    // Unlike SelectTrack, this clears the wrapper flag for header rows too.
                    view.MediaPresetWrapper.Selected = false;
                    view.Selected = false;
                    break;
                }
            }
        }

        public void Select(IQueueListItemPresetView<T> aQueueListItemPresetView)
        {
            // An item that is already selected is left alone, so calling Select twice raises the
            // callback once. MediaPresetWrapper must be set.
            if (!aQueueListItemPresetView.MediaPresetWrapper.Selected)
            {
                aQueueListItemPresetView.MediaPresetWrapper.Selected = true;
                if (aQueueListItemPresetView.MediaPresetWrapper.MediaPresetDisplayType == DraggableListItemType.HEADER)
                {
                    if (iHeaderSelected != null)
                    {
                        // Headers are not added to SelectedTracks; the header callback gets the
                        // current dictionary instead.
                        iHeaderSelected(SelectedTracks, aQueueListItemPresetView.MediaPresetWrapper);
                    }
                }
                else
                {
                    Console.WriteLine("Add Track " + aQueueListItemPresetView.MediaPresetWrapper.ListIndex);
                    // A track whose ListIndex is already a key gets its flag set but raises no
                    // iSelected call.
                    if (!iSelectedTracks.ContainsKey((uint)aQueueListItemPresetView.MediaPresetWrapper.ListIndex))
                    {
                        iSelectedTracks.Add((uint)aQueueListItemPresetView.MediaPresetWrapper.ListIndex,
                            aQueueListItemPresetView.MediaPresetWrapper);
                        if (iSelected != null)
                        {
                            iSelected(SelectedTracks, aQueueListItemPresetView.MediaPresetWrapper, true);
                        }
                    }
                }
            }
        }

        public void Unselect(IQueueListItemPresetView<T> aQueueListItemPresetView)
        {
            if (aQueueListItemPresetView.MediaPresetWrapper.Selected)
            {
                aQueueListItemPresetView.MediaPresetWrapper.Selected = false;
                if (aQueueListItemPresetView.MediaPresetWrapper.MediaPresetDisplayType == DraggableListItemType.HEADER)
                {
                    if (iHeaderUnselected != null)
                    {
                        iHeaderUnselected(SelectedTracks, aQueueListItemPresetView.MediaPresetWrapper);
                    }
                }
                else
                {
                    Console.WriteLine("Remove Track " + aQueueListItemPresetView.MediaPresetWrapper.ListIndex);
                    // Only an actual removal raises iSelected with false.
                    if (iSelectedTracks.ContainsKey((uint)aQueueListItemPresetView.MediaPresetWrapper.ListIndex))
                    {
                        iSelectedTracks.Remove((uint)aQueueListItemPresetView.MediaPresetWrapper.ListIndex);
                        if (iSelected != null)
                        {
                            iSelected(SelectedTracks, aQueueListItemPresetView.MediaPresetWrapper, false);
                        }
                    }
                }
            }
        }

        public void ToggleSelect(IQueueListItemPresetView<T> aQueueListItemPresetView)
        {
            // The choice follows the wrapper's Selected flag, not the view's.
            if (!aQueueListItemPresetView.MediaPresetWrapper.Selected)
            {
                Select(aQueueListItemPresetView);
            }
            else
            {
                Unselect(aQueueListItemPresetView);
            }
        }

        private void HandleClick(IQueueListItemPresetView<T> aQueueListItemPresetView)
        {
            aQueueListItemPresetView.TrackContainer.Vclick += (s, e) =>
            {
                // Once the snapshot is marked disposed, clicks do nothing.
                if (SnapshotDisposed == false)
                {
                    if (!iEditMode)
                    {
                        // Outside edit mode the click goes to the item itself and selection is
                        // left unchanged.
                        aQueueListItemPresetView.MediaPresetWrapper.ItemClicked();
                    }
                    else if (!aQueueListItemPresetView.DeleteInProgress)
                    {
                        // In edit mode, a row with a delete in progress ignores clicks; an
                        // unselected row goes through ToggleSelect, which ends in Select.
                        if (!aQueueListItemPresetView.MediaPresetWrapper.Selected)
                        {
                            ToggleSelect(aQueueListItemPresetView);
                        }
                        else
                        {
                            // Deselecting repeats Unselect's steps inline: header rows call
                            // iHeaderUnselected, and other rows leave SelectedTracks and raise
                            // iSelected with false only if their key was present.
                            aQueueListItemPresetView.MediaPresetWrapper.Selected = false;
                            if (aQueueListItemPresetView.MediaPresetWrapper.MediaPresetDisplayType == DraggableListItemType.HEADER)
                            {
                                if (iHeaderUnselected != null)
                                {
                                    iHeaderUnselected(SelectedTracks, aQueueListItemPresetView.MediaPresetWrapper);
                                }
                            }
                            else
                            {
                                Console.WriteLine("Remove Track " + aQueueListItemPresetView.MediaPresetWrapper.ListIndex);
                                if (iSelectedTracks.ContainsKey((uint)aQueueListItemPresetView.MediaPresetWrapper.ListIndex))
                                {
                                    iSelectedTracks.Remove((uint)aQueueListItemPresetView.MediaPresetWrapper.ListIndex);
                                    if (iSelected != null)
                                    {
                                        iSelected(SelectedTracks, aQueueListItemPresetView.MediaPresetWrapper, false);
                                    }
                                }
                            }
                        }
                    }
                }
            };
        }

        public IControl GetRootControl(IQueueListItemPresetView<T> aControl)
        {
            return aControl;
        }

        public void UpdateItem(IQueueListItemPresetView<T> aItem, int aIndex, IDraggableListItem<T> aValue)
        {
            // Content and edit mode are applied only while the snapshot is live; after that the
            // row keeps what it last showed.
            if (SnapshotDisposed == false) {
                aItem.SetItem(aValue);
                // Edit mode is reapplied after SetItem so a row reused for another item matches
                // the provider's current mode.
                aItem.SetEditMode(iEditMode);
            }
        }

        public void DestroyItem(IQueueListItemPresetView<T> aControl)
        {
            aControl.Dispose();
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so a caller that changes it changes this
        /// provider's selection state.
        /// </summary>
        public Dictionary<uint, IDraggableListItem<T>> SelectedTracks
        {
            get
            {
                return iSelectedTracks;
            }
        }

        public int Height
        {
            get
            {
                return 40;
            }
        }

        public int HeaderHeight
        {
            get
            {
                return 80;
            }
        }


        #endregion
    }
}

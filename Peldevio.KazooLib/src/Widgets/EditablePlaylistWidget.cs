/*
 * Shows a playlist as a grouped, drag-reorderable, virtualized list inside a scroller.
 * SetDataProvider reads the whole snapshot in one fragment. It turns the items into row wrappers
 * (HEADER, TRACK, LASTTRACK or SINGLETRACK) with running Y offsets, then either creates the
 * dynamic list or refreshes it in place. Callbacks given to the control provider handle track and
 * group selection and the drag lifecycle through PlaylistReorder. A drop places a floating copy of
 * the row and calls the reorder action with the row that should precede the moved tracks, or
 * re-reads the snapshot when nothing would move. Spinners and overlays added by edit-mode, delete
 * and clear operations are removed when the next fragment is processed, and most deferred work is
 * wrapped in the dispose handler's WhenNotDisposed.
 */
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Providers;
using Peldevio.KazooLib.Views.CommonView;
using Peldevio.KazooLib.Views.ControlProviders;
using CyreTro.Media;
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.Runner.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Peldevio.KazooLib.Widgets
{
    public class EditablePlaylistWidget<T> : IControl, IDisposable
    {
        private readonly AppTab iAppTab;
        private readonly TabHandlers iHandlers;
        private readonly JScroller iScroller;
        /// <summary>
        /// Last non-empty snapshot, kept so DropHandle can re-read it when a drop would not change
        /// the order.
        /// </summary>
        private IWatchableSnapshot<T> iSnapshot = null;
        /// <summary>
        /// Stays null until the first non-empty fragment is processed, and is removed and nulled
        /// again when the playlist becomes empty or is unbound, so the next fragment builds a fresh
        /// list.
        /// </summary>
        private JDynamicListGroup<IQueueListItemPresetView<T>, IDraggableListItem<T>> iList = null;
        private PresetValueProvider<T> iDatumValueProvider = null;
        private PresetListItemControlProvider<T> iControlProvider = null;
        private JAutoScroll iAutoScroll;
        private NoDataWidget iNoDataWidget;
        /// <summary>
        /// Overlay inserted by RemoveAll and removed by the next SetDataProvider call.
        /// </summary>
        private NoDataWidget iClearingPlaylistWidget;

        /// <summary>
        /// -1 means there is no pending scroll target; any other value is applied when the list is
        /// created.
        /// </summary>
        private int iCurrentIndex;
        /// <summary>
        /// Derived from the window height in the dimension binding and read only when the list is
        /// created, so a later resize does not change an existing list.
        /// </summary>
        private int iCacheElements;
        private double iScreenHeight;
        private Binding<IAppDimensions> iDimensionBinding;
        /// <summary>
        /// Set by GetSelectedDelete when something was selected, so the next snapshot clears the
        /// selection.
        /// </summary>
        private bool iDeleteInProgress = false;

        private DisposeHandler iDisposeHandler;

        /// <summary>
        /// Sum of every wrapper's ItemHeight, headers included, rebuilt for each fragment.
        /// </summary>
        private int iContentHeight = 0;
        /// <summary>
        /// Y offset of each wrapper, with entry k matching the wrapper whose ListIndex is k.
        /// </summary>
        private List<int> iRunningHeights;
        /// <summary>
        /// Same offsets but without header rows, so entry k is the position of the k-th track.
        /// </summary>
        private List<int> iRunningIndexHeights;
        private List<T> iMediaPresets;
        private bool iEditMode = false;
        /// <summary>
        /// One wrapper per track, plus one extra header row for each group with more than one
        /// track.
        /// </summary>
        private List<IDraggableListItem<T>> iMediaPresetWrappers;
        /// <summary>
        /// Floating copy of a dropped row, shown at its new position until the next fragment
        /// arrives.
        /// </summary>
        private IQueueListItemPresetView<T> iDragHandle = null;
        private SpinnerWidget iSpinner;
        private PlaylistReorder<T> iPlaylistReorder;
        private IGroupableListItem<T> iGroupableListItem;

        private Action<bool, bool> iIsEditModeAction;
        private Action<int> iSelectedCountChangedAction;
        private Action<EPlaylistEnabledState> iDisableQueueAction;
        private Action<T, IEnumerable<IDraggableListItem<T>>> iReorderAction;
        private Func<T, IEnumerable<T>, IDraggableListItem<T>> iGetPlaylistItem;
        private Func<IInnerControl<T>> iInnerControlFactory;
        private IContainerControl iListContainer;

        private IPlaylistSizes iPlaylistSizes;

        /// <summary>
        /// Selection dictionary keyed by ListIndex, replaced by each selection callback and read
        /// when a drag starts or ends.
        /// </summary>
        private Dictionary<uint, IDraggableListItem<T>> iSelectedTracks;

        /// <summary>
        /// Stores the callbacks and sizes, builds the container with its loading placeholder, shows
        /// a spinner and starts watching the window size.
        /// </summary>
        public EditablePlaylistWidget(AppTab aAppTab, JScroller aScroller, IPlaylistSizes aPlaylistSizes, IGroupableListItem<T> aGroupableListItem, Action<bool, bool> aEditModeAction, Action<int> aSelectedCountChangedAction, Action<EPlaylistEnabledState> aDisableQueueAction, Action<T, IEnumerable<IDraggableListItem<T>>> aReorderAction, Func<T, IEnumerable<T>, IDraggableListItem<T>> aGetPlaylistItem, Func<IInnerControl<T>> aInnerControlFactory)
        {
            iAppTab = aAppTab;
            iScroller = aScroller;
            iPlaylistSizes = aPlaylistSizes;
            iGroupableListItem = aGroupableListItem;
            iIsEditModeAction = aEditModeAction;
            iSelectedCountChangedAction = aSelectedCountChangedAction;
            iDisableQueueAction = aDisableQueueAction;
            iReorderAction = aReorderAction;
            iGetPlaylistItem = aGetPlaylistItem;
            iInnerControlFactory = aInnerControlFactory;
            iDisposeHandler = new DisposeHandler();

            iHandlers = aAppTab.TabHandler;
            iContentHeight = 0;
            iDeleteInProgress = false;
            iPlaylistReorder = new PlaylistReorder<T>(aPlaylistSizes);
            iDragHandle = null;

            iCurrentIndex = -1;
            CreateControls();

            // iSpinner and iList are both still null here, so a spinner is always put at the top
            // of the container until the first fragment is processed.
            if (iSpinner == null)
            {
                iSpinner = new SpinnerWidget(iAppTab.TabHandler, "spinner-lg", true);
                iListContainer.Insert(iSpinner, 0);
                if (iList != null)
                    iList.AddClass("ohjinvisible");
            }

            // The binding runs again whenever the app dimensions change; the early returns skip
            // work when the height has not changed or the derived cache size is the same.
            iDimensionBinding = new Binding<IAppDimensions>(aAppTab.PlatformRunnerOptions.WatchableAppDimension, size =>
                {
                    if (size.WindowDimensions == null || size.WindowDimensions.Size.Height == iScreenHeight)
                        return;

                    iScreenHeight = size.WindowDimensions.Size.Height;
                    // Rows are treated as 65 units tall below a 130-unit band; for example, a
                    // height of 800 gives (800 - 130) / 65 = 10.3, which rounds to 10, and with a
                    // multiplier of 2 the cache becomes 20.
                    var cachedElements = (int)Math.Ceiling(Math.Round((size.WindowDimensions.Size.Height - 130) / 65.0));
                    var cache = (int)(cachedElements * Config.CacheElementsMultipler);
                    if (iCacheElements == cache)
                        return;

                    iCacheElements = cache;
                    iAppTab.Log.Write("QueueWidget CacheElements : " + iCacheElements + "\n");
                });
        }

        public IList<T> Items => iMediaPresets;

        /// <summary>
        /// Only shows the "Clearing Playlist" overlay and leaves edit mode; the overlay stays until
        /// SetDataProvider is called with the next snapshot.
        /// </summary>
        public void RemoveAll()
        {
            iClearingPlaylistWidget = new NoDataWidget(iAppTab.TabHandler, "Clearing Playlist", "full-screen", true);
            iListContainer.Insert(iClearingPlaylistWidget, 0);

            SetEditMode(false);
        }

        /// <summary>
        /// Takes the values of the rows currently selected in the control provider and puts a
        /// spinner on each of those rows. An empty selection returns an empty list and leaves the
        /// delete flag unchanged.
        /// </summary>
        public List<T> GetSelectedDelete()
        {
            var selectedList = new List<T>();

            foreach (var track in iControlProvider.SelectedTracks)
            {
                selectedList.Add(track.Value.Value);
                iControlProvider.ShowSpinner((uint)track.Value.ListIndex, true, false);
            }

            if (selectedList.Count > 0)
                iDeleteInProgress = true;

            return selectedList;
        }

        /// <summary>
        /// Called for each new snapshot, including null, which means a pending state. While a
        /// snapshot is read, the control provider is flagged with SnapshotDisposed; the flag is
        /// cleared only after a non-empty fragment has been applied.
        /// </summary>
        public void SetDataProvider(IWatchableSnapshot<T> aSnapshot)
        {
            if (iControlProvider != null)
                iControlProvider.SnapshotDisposed = true;

            DisposeMediaPresetWrappers();

            iDisposeHandler.WhenNotDisposed(() =>
                {
                    // A finished delete or reorder makes the old selection meaningless, so it is
                    // cleared and the count callback receives 0.
                    if (iDeleteInProgress)
                    {
                        iDeleteInProgress = false;
                        ClearSelectedTracks();
                    }

                    if (iPlaylistReorder.ReorderInProgress)
                        ClearSelectedTracks();

                    if (iClearingPlaylistWidget != null)
                    {
                        Helper.FindAndRemoveChild(iListContainer, iClearingPlaylistWidget);
                        iClearingPlaylistWidget = null;
                    }

                    // Null reports Pending and zero items report Disabled; both leave edit mode
                    // and show the "Playlist is empty" text instead of the list.
                    if (aSnapshot == null || aSnapshot.Total == 0)
                    {
                        iEditMode = false;
                        iIsEditModeAction(false, false);
                        iDisableQueueAction(aSnapshot == null ? EPlaylistEnabledState.Pending : EPlaylistEnabledState.Disabled);
                        iNoDataWidget.NoDataText = "Playlist is empty";
                        iNoDataWidget.Container.Visible = true;
                        if (iList != null)
                        {
                            RemoveListIfPresent();
                            RemoveSpinnerIfPresent();
                        }
                        else
                            RemoveSpinnerIfPresent();
                    }
                    else
                    {
                        iNoDataWidget.Container.Visible = false;

                        iSnapshot = aSnapshot;
                        iSnapshot.Read(0, aSnapshot.Total, fragment =>
                        {
                            // Whatever wrapper set exists when the fragment arrives is released
                            // before being rebuilt, so wrappers are never disposed twice or leaked
                            // across reads.
                            DisposeMediaPresetWrappers();

                            iDisposeHandler.WhenNotDisposed(() =>
                            {
                                iContentHeight = 0;

                                // A null fragment or null data changes nothing else: the spinner
                                // stays and SnapshotDisposed remains true.
                                if (fragment != null && fragment.Data != null)
                                {
                                    var groupNo = 0;
                                    var lastGroup = string.Empty;
                                    var headerMediaPreset = 0;
                                    iMediaPresets = fragment.Data.ToList();
                                    iMediaPresetWrappers = new List<IDraggableListItem<T>>();
                                    iRunningHeights = new List<int>();
                                    iRunningIndexHeights = new List<int>();
                                    string lastSubTitle = string.Empty;
                                    bool allMatchingLastSubTitle = true;
                                    IList<T> groupedTracks = new List<T>();

                                    // Groups are runs of adjacent items with the same header, so a
                                    // header that appears again later starts a new group. For
                                    // headers A, A, B, C, C, C the rows are HEADER, TRACK,
                                    // LASTTRACK for A; SINGLETRACK for B; and HEADER, TRACK,
                                    // TRACK, LASTTRACK for C. That is 9 wrappers for 6 items, in
                                    // groups 1 to 3.
                                    for (int i = 0; i < iMediaPresets.Count; i++)
                                    {
                                        var item = iMediaPresets[i];
                                        var header = iGroupableListItem.GetGroupHeader(item);
                                        // lastGroup starts as an empty string, so leading items
                                        // whose header is empty fall into the else branch with
                                        // group number 0 and no header row.
                                        if (header != lastGroup)
                                        {
                                            lastSubTitle = iGroupableListItem.GetSubtitle(item);
                                            allMatchingLastSubTitle = true;
                                            // The same list instance goes to every AddPlaylistItem
                                            // call of a group and keeps growing, so any wrapper
                                            // that keeps the reference sees the whole group once
                                            // the loop ends.
                                            groupedTracks = new List<T>();
                                            groupedTracks.Add(iMediaPresets[i]);

                                            groupNo++;

                                            // && binds tighter than ||, so this reads (next item
                                            // exists and has a different header) or (this is the
                                            // last item); in either case the group has one item.
                                            if (i + 1 < iMediaPresets.Count && iGroupableListItem.GetGroupHeader(iMediaPresets[i + 1]) != header || i == iMediaPresets.Count - 1)
                                                AddPlaylistItem(iMediaPresets[i], groupedTracks, DraggableListItemType.SINGLETRACK, groupNo);
                                            else
                                            {
                                                // A group with several tracks gets a header row and
                                                // a track row built from the same first item.
                                                AddPlaylistItem(iMediaPresets[i], groupedTracks, DraggableListItemType.HEADER, groupNo);
                                                // Index of the header row, so the subtitle pass
                                                // below starts there.
                                                headerMediaPreset = iMediaPresetWrappers.Count - 1;
                                                AddPlaylistItem(iMediaPresets[i], groupedTracks, DraggableListItemType.TRACK, groupNo);
                                            }
                                            lastGroup = header;
                                        }
                                        else
                                        {
                                            // If any track's subtitle differs from the first
                                            // track's, every row from the header to the last track
                                            // is given its own subtitle; otherwise the rows keep
                                            // what iGetPlaylistItem gave them.
                                            if (lastSubTitle != iGroupableListItem.GetSubtitle(item))
                                                allMatchingLastSubTitle = false;

                                            groupedTracks.Add(iMediaPresets[i]);
                                            if (i + 1 < iMediaPresets.Count && iGroupableListItem.GetGroupHeader(iMediaPresets[i + 1]) != header || i == iMediaPresets.Count - 1)
                                            {
                                                AddPlaylistItem(iMediaPresets[i], groupedTracks, DraggableListItemType.LASTTRACK, groupNo);

                                                if (!allMatchingLastSubTitle)
                                                {
                                                    for (int j = headerMediaPreset; j < iMediaPresetWrappers.Count; j++)
                                                    {
                                                        IDraggableListItem<T> mediaPresetItem = iMediaPresetWrappers[j];
                                                        mediaPresetItem.Subtitle = iGroupableListItem.GetSubtitle(mediaPresetItem.Value);
                                                    }
                                                }
                                            }
                                            else
                                                AddPlaylistItem(iMediaPresets[i], groupedTracks, DraggableListItemType.TRACK, groupNo);
                                        }
                                    }

                                    // The reorder helper works on the same wrapper list that the
                                    // list rows display.
                                    iPlaylistReorder.MediaPresetWrappers = iMediaPresetWrappers;

                                    // The first non-empty fragment creates the list; later
                                    // fragments refresh the existing one in place.
                                    if (iList == null)
                                    {
                                        CreateListControls();
                                        // This runs after CreateListControls has reset the
                                        // position to 0. Math.Min clamps the index, so an index of
                                        // 20 with 15 tracks scrolls to the 15th track.
                                        if (iCurrentIndex != -1 && iRunningIndexHeights.Count > 0)
                                        {
                                            iList.Scroller.Position = iRunningIndexHeights[Math.Min(iRunningIndexHeights.Count - 1, iCurrentIndex)];
                                        }
                                    }
                                    else
                                    {

                                        if (iDatumValueProvider != null)
                                        {
                                            iList.RemoveClass("ohjinvisible");
                                            ListVisible = true;
                                            iDatumValueProvider.Snapshot = iMediaPresetWrappers;
                                            // Passes the new count, total height and offsets so
                                            // the virtualized list can re-lay out without being
                                            // rebuilt.
                                            iList.ContentsChanged((uint)iMediaPresetWrappers.Count, (uint)iContentHeight, iRunningHeights.ToArray());
                                        }
                                    }

                                    iDisableQueueAction(EPlaylistEnabledState.Enabled);

                                    // A drag handle left from a drop is removed once the reordered
                                    // data has been shown.
                                    if (iScroller != null && iDragHandle != null)
                                        DestroyDragHandle();

                                    RemoveSpinnerIfPresent();

                                    if (iPlaylistReorder.ReorderInProgress)
                                        iPlaylistReorder.ReorderInProgress = false;

                                    if (iControlProvider != null)
                                        iControlProvider.SnapshotDisposed = false;
                                }
                            });
                        });
                    }
                }
            );
        }

        /// <summary>
        /// Each row starts where the previous row ends: with heights of 40 and 65, the rows sit at
        /// 0, 40 and 105. ListIndex is the position in the wrapper list, so
        /// iRunningHeights[ListIndex] equals YPosition.
        /// </summary>
        private void AddPlaylistItem(T aMediaPreset, IList<T> aPresetGroup, DraggableListItemType aDraggableListItemType, int aGroupIndex)
        {
            var mediaPresetWrapper = iGetPlaylistItem(aMediaPreset, aPresetGroup);
            mediaPresetWrapper.MediaPresetDisplayType = aDraggableListItemType;
            var heightIndex = 0;
            if (iMediaPresetWrappers.Count > 0)
            {
                IDraggableListItem<T> lastItem = iMediaPresetWrappers.Last();
                heightIndex = lastItem.YPosition + lastItem.ItemHeight;
            }
            mediaPresetWrapper.YPosition = heightIndex;
            mediaPresetWrapper.GroupIndex = aGroupIndex;
            mediaPresetWrapper.ListIndex = iMediaPresetWrappers.Count;
            iMediaPresetWrappers.Add(mediaPresetWrapper);
            iRunningHeights.Add(heightIndex);
            // Header rows are left out of the track offsets so that track indexes can be used to
            // scroll.
            if (mediaPresetWrapper.MediaPresetDisplayType != DraggableListItemType.HEADER)
                iRunningIndexHeights.Add(heightIndex);
            iContentHeight += mediaPresetWrapper.ItemHeight;
        }

        /// <summary>
        /// The spinner, list, overlays and drag handle are all later added to this container, which
        /// holds the loading placeholder inside the scroller.
        /// </summary>
        private void CreateControls()
        {
            iListContainer = iAppTab.TabHandler.Handler.CreateContainer();
            iNoDataWidget = new NoDataWidget(iHandlers, "Loading Playlist");
            iListContainer.Add(iNoDataWidget);
            iScroller.Add(iListContainer);
        }

        /// <summary>
        /// Rebuilds everything that depends on the current wrappers: the value provider,
        /// auto-scroll, the control provider with its selection and drag callbacks, and the dynamic
        /// list. Any older list and the spinner are removed first.
        /// </summary>
        private void CreateListControls()
        {
            // These locals belong to the list built by this call. Drag start sets them, and the
            // end, move and cancel callbacks read them.
            IDraggableListItem<T> dragItem = null;
            IQueueListItemPresetView<T> dragListItem = null;

            RemoveListIfPresent();

            RemoveSpinnerIfPresent();

            iDatumValueProvider = new PresetValueProvider<T>(iMediaPresetWrappers, iAppTab.Log, iAppTab.Network);
            iAutoScroll = iHandlers.HandlerOhJ.CreateAutoScroll(iScroller, new JAutoScrollOptions { StartOnMouseDown = false, AutoScrollBoundarySizePercent = 0.1 });

            iControlProvider = new PresetListItemControlProvider<T>(iAppTab, iRunningHeights.ToArray(), iScroller, (selected, currentMediaPreset, isSelected) =>
            {
                iDisposeHandler.WhenNotDisposed(() =>
                {
                    // Walks back through the clicked row's group. When a track is unselected, the
                    // group's header row is unselected as well; the walk stops at the group
                    // boundary or at the header.
                    for (int i = currentMediaPreset.ListIndex; i >= 0; i--)
                    {
                        IDraggableListItem<T> mediaPresetItem = iMediaPresetWrappers[i];
                        if (mediaPresetItem.GroupIndex != currentMediaPreset.GroupIndex)
                            break;

                        if (!isSelected && mediaPresetItem.MediaPresetDisplayType == DraggableListItemType.HEADER)
                        {
                            iControlProvider.UnselectTrack((uint)i);
                            break;
                        }
                    }
                    if (isSelected)
                        iControlProvider.SelectTrack((uint)currentMediaPreset.ListIndex);
                    else
                        iControlProvider.UnselectTrack((uint)currentMediaPreset.ListIndex);

                    // The provider's dictionary replaces the stored selection, and its count is
                    // reported.
                    iSelectedTracks = selected;
                    iSelectedCountChangedAction(selected.Count);
                });
            }, (selected, currentMediaPreset) =>
            {
                SelectHeader(selected, currentMediaPreset);
            }, (selected, currentMediaPreset) =>
            {
                iDisposeHandler.WhenNotDisposed(() =>
                {
                    // Header unselect walks forward through the group and clears the selected flag
                    // and the row selection for every row. Only SINGLETRACK and LASTTRACK rows are
                    // removed from the dictionary.
                    for (int i = currentMediaPreset.ListIndex; i < iMediaPresetWrappers.Count; i++)
                    {
                        IDraggableListItem<T> mediaPresetItem = iMediaPresetWrappers[i];
                        if (mediaPresetItem.GroupIndex != currentMediaPreset.GroupIndex)
                            break;

                        if (mediaPresetItem.MediaPresetDisplayType == DraggableListItemType.SINGLETRACK || mediaPresetItem.MediaPresetDisplayType == DraggableListItemType.LASTTRACK)
                            selected.Remove((uint)i);

                        mediaPresetItem.Selected = false;
                        iControlProvider.UnselectTrack((uint)i);

                    }

                    iSelectedTracks = selected;
                    iSelectedCountChangedAction(selected.Count);
                });
            }, delegate (IQueueListItemPresetView<T> listitem)
            {
                // Drag start is ignored while a reorder is waiting for its snapshot. Otherwise it
                // selects the dragged row, shows the selection count as a badge, hides the row's
                // own view and starts auto-scroll.
                if (iPlaylistReorder.ReorderInProgress)
                    return;

                iControlProvider.Select(listitem);
                listitem.Container.BadgeText = iSelectedTracks.Count.ToString();
                dragItem = listitem.MediaPresetWrapper;
                iPlaylistReorder.DragStart();

                dragListItem = listitem;
                dragListItem.Container.Visible = false;
                dragItem.IsSorting = true;

                iAutoScroll.Start();
            }, delegate (IQueueListItemPresetView<T> listitem)
            {
                // The selected wrappers are copied into a list before DragEnd, so the drop
                // callback works on the selection as it was at release.
                if (iPlaylistReorder.ReorderInProgress || !dragItem.IsSorting)
                    return;

                dragItem.IsSorting = false;
                List<IDraggableListItem<T>> list = new List<IDraggableListItem<T>>();

                foreach(KeyValuePair<uint, IDraggableListItem<T>> item in iSelectedTracks)
                {
                    list.Add(item.Value);
                }

                // DragEnd either calls the drop callback with a target index or calls the restore
                // callback, which shows the hidden row again.
                iPlaylistReorder.DragEnd(dragItem, (dropHandleIndex) => { DropHandle(dragItem, dropHandleIndex, list); }, () =>
                {
                    DestroyDragHandle();
                    dragListItem.Container.Visible = true;
                    dragItem.IsSorting = false;
                });
            }, delegate (IQueueListItemPresetView<T> listitem)
            {
                // Moves are skipped while auto-scroll is scrolling. The row's Y is converted to
                // content coordinates: PositionY 200 plus a scroll of 500 minus a header of 60
                // gives 640.
                if (iAutoScroll.IsScrolling)
                    return;

                iPlaylistReorder.DragMove((int)(dragListItem.Container.PositionY + iScroller.Position - iPlaylistSizes.PlaylistScrollerHeader), dragItem, (row, pos) =>
                {
                    iList.MoveItem(row, pos);
                });
            }, delegate (IQueueListItemPresetView<T> listitem)
            {
                if (iPlaylistReorder.ReorderInProgress)
                    return;

                // Cancelling moves the displaced rows back through the same MoveItem callback and
                // shows the hidden row again.
                iPlaylistReorder.DragCancel((row, pos) =>
                {
                    iList.MoveItem(row, pos);
                });
                DestroyDragHandle();
                dragListItem.Container.Visible = true;
                dragItem.IsSorting = false;
            }, iInnerControlFactory);

            // The options take the cache size, offsets and content height computed for the current
            // wrappers.
            iList = iHandlers.HandlerOhJ.CreateDynamicListGroup<IQueueListItemPresetView<T>, IDraggableListItem<T>>(iControlProvider, iDatumValueProvider, iScroller, new JDynamicListGroupOptions
            {
                ListItemCssClass = " common-text",
                ItemCount = iMediaPresetWrappers.Count,
                RenderTimer = 25,
                CachedElements = iCacheElements,
                ScrollThrottle = 100,
                ItemHeights = iRunningHeights.ToArray(),
                ContentHeight = iContentHeight,
                LookAhead = 12,
                Height = "initial"
            }).WithClass("full-width view-list-alternating");

            iListContainer.Add(iList);
            
            // Image requests are paused while the list scrolls and resumed when scrolling ends.
            iList.Scroller.ScrollStart += (s,e) =>
            {
                iAppTab.ImageScheduler.EnableRequests = false;
            };

            iList.Scroller.ScrollEnd += (s, e) =>
            {
                iAppTab.ImageScheduler.EnableRequests = true;
            };
                
            
            // Init comes before ContentsChanged, and the position is reset to 0 afterwards, so any
            // scroll target has to be applied after this method returns.
            iList.Init();
            iList.ContentsChanged((uint)iMediaPresetWrappers.Count, (uint)iContentHeight, iRunningHeights.ToArray());
            iList.Scroller.Position = 0;
        }

        /// <summary>
        /// Selecting a header walks forward through its group and marks every row as selected in
        /// the control provider. Only SINGLETRACK and LASTTRACK rows are added to the dictionary
        /// and flagged Selected, and keys already present are skipped.
        /// </summary>
        private void SelectHeader(Dictionary<uint, IDraggableListItem<T>> aSelectedTracks, IDraggableListItem<T> aCurrent)
        {
            iDisposeHandler.WhenNotDisposed(() =>
                {
                    for (int i = aCurrent.ListIndex; i < iMediaPresetWrappers.Count; i++)
                    {
                        IDraggableListItem<T> mediaPresetItem = iMediaPresetWrappers[i];
                        if (mediaPresetItem.GroupIndex != aCurrent.GroupIndex)
                            break;

                        if (mediaPresetItem.MediaPresetDisplayType == DraggableListItemType.SINGLETRACK || mediaPresetItem.MediaPresetDisplayType == DraggableListItemType.LASTTRACK)
                        {
                            if (!aSelectedTracks.ContainsKey((uint)i))
                                aSelectedTracks.Add((uint)i, mediaPresetItem);

                            mediaPresetItem.Selected = true;
                        }
                        iControlProvider.SelectTrack((uint)i);
                    }

                    iSelectedTracks = aSelectedTracks;
                    iSelectedCountChangedAction(aSelectedTracks.Count);
                });
        }

        /// <summary>
        /// Builds a standalone row view outside the virtualized list, in edit mode and with
        /// drag-handle classes, to stand in for the dropped row.
        /// </summary>
        private IQueueListItemPresetView<T> CreateDropContainer(IDraggableListItem<T> aMediaPresetWrapper)
        {
            var dragItem = new QueueListItemPresetView<T>(iAppTab, iScroller, iInnerControlFactory);
            dragItem.SetItem(aMediaPresetWrapper);
            dragItem.Container.Visible = true;
            dragItem.SetEditMode(true);
            dragItem.Container.AddClass("ohjdraghandle-container");
            dragItem.Container.AddClass("ohjdraghandle-container-shadow");
            return dragItem;
        }

        public void DestroyDragHandle()
        {
            if (iDragHandle != null)
            {
                Helper.FindAndRemoveChild(iListContainer, iDragHandle);
                iDragHandle = null;
            }
        }

        /// <summary>
        /// aTargetPreset is a wrapper index passed as a double. The handle is placed in one of
        /// three ways. On the last row it sits flush with the bottom of that row. When moving up it
        /// takes the target's offset: a handle at 8 dropped on 3 sits at iRunningHeights[3]. When
        /// moving down it ends at the bottom of the target: dropped on 5, it sits at
        /// iRunningHeights[6] minus the handle's height.
        /// </summary>
        private void DropHandle(IDraggableListItem<T> aHandle, double aTargetPreset, IEnumerable<IDraggableListItem<T>> aMediaPresetList)
        {
            DestroyDragHandle();
            iDragHandle = CreateDropContainer(aHandle);
            iListContainer.Add(iDragHandle);

            IDraggableListItem<T> targetItem = iMediaPresetWrappers[(int)aTargetPreset];
            int moveElementIndex = -1;

            if (targetItem.ListIndex == iMediaPresetWrappers.Count - 1)
            {
                // For the last row, Math.Min keeps the index on that row; the increment below
                // makes moveElementIndex equal to the row count, so the preceding row is the last
                // one.
                moveElementIndex = Math.Min(targetItem.ListIndex + 1, iRunningHeights.Count - 1);
                iAppTab.TabHandler.Handler.Eval(string.Format("$('#{0}').moveElementPosition(0,{1});", iDragHandle.Id, iRunningHeights[moveElementIndex] + targetItem.ItemHeight - aHandle.ItemHeight));

                moveElementIndex++;
            }
            else if (aHandle.ListIndex > targetItem.ListIndex)
            {
                moveElementIndex = Math.Min(targetItem.ListIndex, iRunningHeights.Count - 1);
                iAppTab.TabHandler.Handler.Eval(string.Format("$('#{0}').moveElementPosition(0,{1});", iDragHandle.Id, iRunningHeights[moveElementIndex]));
            }
            else
            {
                moveElementIndex = Math.Min(targetItem.ListIndex + 1, iRunningHeights.Count - 1);
                iAppTab.TabHandler.Handler.Eval(string.Format("$('#{0}').moveElementPosition(0,{1});", iDragHandle.Id, iRunningHeights[moveElementIndex] - aHandle.ItemHeight));
            }

            iControlProvider.ShowSpinner((uint)aHandle.ListIndex, true, true);
            var windowsTrackId = iPlaylistReorder.ForwardDirection || targetItem.Index <= 1
                ? iMediaPresetWrappers[(int)aTargetPreset].Value
                : iMediaPresets[Math.Max(0, targetItem.Index - 2)];


            // The row before the insertion point becomes the preceding track; for example,
            // moveElementIndex 3 gives wrapper 2. An index of 0 means insertion at the top, with
            // no preceding track.
            IDraggableListItem<T> beforeTrack;
            if (moveElementIndex > 0)
            {
                moveElementIndex--;
                beforeTrack = iMediaPresetWrappers[moveElementIndex];
            }
            else
            {
                beforeTrack =  null;
            }
            // A header cannot precede moved tracks, so the row before the header is used instead,
            // which is the previous group's last row. If the header is the first row, the tracks
            // go to the top.
            if (iMediaPresetWrappers[moveElementIndex].MediaPresetDisplayType == DraggableListItemType.HEADER)
            {
                
                if (moveElementIndex == 0)
                {
                    beforeTrack = null;
                }
                else
                {
                    moveElementIndex--;
                    beforeTrack = iMediaPresetWrappers[moveElementIndex];
                }
            }

            // The handle loses its shadow, cannot be dragged again and shows a spinner until the
            // reordered snapshot arrives.
            iDragHandle.Container.RemoveClass("ohjdraghandle-container-shadow");
            iDragHandle.DisableSort();
            iDragHandle.ShowSpinner(true, true, true);

            // A null preceding track sends default(T), meaning the start of the playlist. If the
            // preceding track's Index equals the first moved track's Index, nothing moves and the
            // snapshot is read again instead.
            if (beforeTrack == null || (beforeTrack != null && aMediaPresetList.Count() > 0 && beforeTrack.Index != aMediaPresetList.ToList()[0].Index))
                iReorderAction(beforeTrack == null ? default(T) : beforeTrack.Value, aMediaPresetList);
            else
                SetDataProvider(iSnapshot);
        }

        /// <summary>
        /// Removes the list and spinner, shows the placeholder and releases the wrappers, but keeps
        /// the control provider and edit-mode state.
        /// </summary>
        public void Unbind()
        {
            RemoveListIfPresent();
            RemoveSpinnerIfPresent();
            iNoDataWidget.Container.Visible = true;
            DisposeMediaPresetWrappers();
        }

        /// <summary>
        /// The count callback receives 0 even when no control provider exists yet.
        /// </summary>
        private void ClearSelectedTracks()
        {
            if (iControlProvider != null)
                iControlProvider.ClearSelectedTracks();

            iSelectedCountChangedAction(0);
        }

        /// <summary>
        /// Write-only property that toggles the invisibility class, and does nothing while there is
        /// no list.
        /// </summary>
        public bool ListVisible
        {
            set
            {
                if (iList != null)
                {
                    if (value)
                        iList.RemoveClass("ohjinvisible");
                    else
                        iList.AddClass("ohjinvisible");
                }
            }
        }

        /// <summary>
        /// Shows the loading spinner and hides the list until the next fragment is processed; it
        /// does nothing if a spinner is already shown.
        /// </summary>
        public void InitData()
        {
            if (iSpinner == null)
            {
                iSpinner = new SpinnerWidget(iAppTab.TabHandler, "spinner-lg", true);
                iListContainer.Insert(iSpinner, 0);
                if (iList != null)
                    iList.AddClass("ohjinvisible");
            }
        }

        /// <summary>
        /// Stops auto-scroll, removes the drag handle, unbinds, reports edit mode off and resets
        /// all drag, delete and selection state, in that order.
        /// </summary>
        public void DestroyData()
        {
            if (iAutoScroll != null)
                iAutoScroll.Stop();
            DestroyDragHandle();
            Unbind();

            DisposeMediaPresetWrappers();

            iIsEditModeAction(false, false);
            Reset();
        }

        /// <summary>
        /// The edit-mode CSS class and the provider's edit mode are only cleared once a control
        /// provider exists.
        /// </summary>
        private void Reset()
        {
            iDragHandle = null;
            iEditMode = false;
            iPlaylistReorder.ReorderInProgress = false;
            iDeleteInProgress = false;
            ClearSelectedTracks();

            if (iControlProvider != null)
            {
                iScroller.RemoveClass("playlist-editmode");
                iControlProvider.SetEditMode(false);
            }
        }

        public string Id => iScroller.Id;

        /// <summary>
        /// The dispose handler is disposed first, before the wrappers are released and the
        /// dimension binding is dropped.
        /// </summary>
        public void Dispose()
        {
            iDisposeHandler.Dispose();

            DisposeMediaPresetWrappers();

            iDimensionBinding.Dispose();
            Unbind();
        }

        /// <summary>
        /// Acts only when the mode changes. A spinner is shown and the provider is flagged with
        /// SnapshotDisposed in both directions; both last until the next fragment is processed or
        /// the list is unbound. Leaving edit mode also runs Reset.
        /// </summary>
        public void SetEditMode(bool aEditMode)
        {
            if (iEditMode != aEditMode)
            {
                if (iSpinner == null)
                {
                    iSpinner = new SpinnerWidget(iAppTab.TabHandler, "spinner-lg", true);
                    iListContainer.Insert(iSpinner, 0);
                    if (iList != null)
                        iList.AddClass("ohjinvisible");
                }

                if (iControlProvider != null)
                    iControlProvider.SnapshotDisposed = true;

                if (aEditMode)
                {
                    iIsEditModeAction(true, true);
                    if (iControlProvider != null)
                    {
                        iScroller.AddClass("playlist-editmode");
                        iControlProvider.SetEditMode(true);
                    }
                }
                else
                {
                    iIsEditModeAction(false, true);
                    Reset();
                }
            }

            // Assigned even when the mode did not change, which keeps the field in step with the
            // caller.
            iEditMode = aEditMode;
        }

        /// <summary>
        /// Disposes every wrapper and drops both item lists, so Items returns null until the next
        /// fragment is processed.
        /// </summary>
        private void DisposeMediaPresetWrappers()
        {
            iAppTab.Log.Write("Disposing mediaPresetWrappers");
            if (iMediaPresetWrappers != null)
            {
                foreach (IDraggableListItem<T> mediaPreset in iMediaPresetWrappers)
                    mediaPreset.Dispose();

                iMediaPresets = null;
                iMediaPresetWrappers = null;
            }
        }

        /// <summary>
        /// Only stores the index; it is applied the next time the list is created.
        /// </summary>
        public int CurrentIndex
        {
            set { iCurrentIndex = value; }
        }

        /// <summary>
        /// Unlike the scroll at list creation, this index counts header rows because it reads
        /// iRunningHeights. It is clamped to the last row and also stored for a later list
        /// creation.
        /// </summary>
        public void ScrollToListIndex(int aIndex)
        {
            iCurrentIndex = aIndex;
            if (iList != null && aIndex != -1 && iRunningHeights != null && iRunningHeights.Count > 0)
                iList.Scroller.Position = iRunningHeights.ElementAt(Math.Min(iRunningHeights.Count - 1, iCurrentIndex));
        }

        /// <summary>
        /// The field is nulled whether or not the list was found in the container, so the next
        /// fragment creates a new list.
        /// </summary>
        private void RemoveListIfPresent()
        {
            if (iList != null)
            {
                var list = iListContainer.Select((control, index) => new { control, index }).FirstOrDefault(x => x.control == iList);

                if (list != null)
                {
                    Helper.FindAndRemoveChild(iListContainer, iList);
                }

                iList = null;
            }
        }

        /// <summary>
        /// Nulling the field lets InitData and SetEditMode insert a new spinner later.
        /// </summary>
        private void RemoveSpinnerIfPresent()
        {
            if (iSpinner != null)
            {
                var list = iListContainer.Select((control, index) => new { control, index }).FirstOrDefault(x => x.control == iSpinner);

                if (list != null)
                {
                    Helper.FindAndRemoveChild(iListContainer, iSpinner);
                }

                iSpinner = null;
            }
        }
    }
}

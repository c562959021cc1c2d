/*
 * List view of media items that owns a dynamic list control, an optional alphabetical index map
 * and a no-data placeholder. Bind hands the content provider to a binding widget, and snapshots
 * arrive in SetDataProvider, which creates the list on first use or else swaps the snapshot into
 * the existing value provider, then rebuilds the index map and toggles the placeholder. A
 * window-height binding sizes the list's element cache and recreates the list when that size
 * changes. Dispose marks the view dead so late callbacks do nothing.
 */
namespace Peldevio.KazooLib.Views.MediaView.ContentView {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using CyreTro.Os.App;
    using CyreTro.Org;
    using CyreTro.Runner.Framework;

    using Peldevio.KazooLib.Lib;
    using Peldevio.KazooLib.Views.ContentView;
    using Peldevio.KazooLib.Widgets;

    public class ViewListLayoutDatum<T> : DynamicView<T, IMediaDatum, IContainerControl>, IView
        where T : IControl, IViewControl {
        private NoDataWidget iNoDataWidget;
        private Boolean iDisposed;
        private DatumValueProvider iDatumValueProvider;
        private ISnapshotProvider<IMediaDatum> iContentData;
        private IDynamicListControlProvider<T, IMediaDatum> iControlProvider;

        /// <summary>
        /// Index whose control carries the common-text-active class; starts at 0.
        /// </summary>
        private Int32 iLastSelected;
        private TabHandlers iHandlers;
        /// <summary>
        /// When true, the no-data placeholder is never shown.
        /// </summary>
        private Boolean iIsPartialView;
        /// <summary>
        /// Optional hook run after each snapshot with the current cancellation token.
        /// </summary>
        private Action<IWatchableSnapshot<IMediaDatum>, CancellationToken> iDataBound;
        private JIndexMap iIndexMap;
        private AppTab iAppTab;
        /// <summary>
        /// Renewed on every snapshot; its token is cancelled when the next snapshot arrives or on
        /// Dispose.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;
        private DataBindingWidget<IMediaDatum> iDataBindingWidget;
        private IWatchableSnapshot<IMediaDatum> iWatchableSnapshot;

        /// <summary>
        /// Computed from window height by the dimension binding; 0 until the first usable
        /// dimensions arrive.
        /// </summary>
        private Int32 iCacheElements;
        /// <summary>
        /// Last height acted on, so repeated notifications with the same height are ignored.
        /// </summary>
        private Double iScreenHeight;
        private Binding<IAppDimensions> iDimensionBinding;

        private IScroller iScroller;

        private readonly String iNoDataText;
        private IIndexMapFactory iFactory;
        private Int32 iContentOffset;

        public ViewListLayoutDatum(AppTab aAppTab, IScroller aScroller, ISnapshotProvider<IMediaDatum> aContentData, IDynamicListControlProvider<T, IMediaDatum> aControlProvider, Boolean aIsPartialView, Boolean aSplitView, Int32 aScrollPosition, Action<Int32> aScrollPositionChanged, IIndexMapFactory aFactory, Int32 aContentOffset, String aNoDataText) : base(aScrollPositionChanged) {
            iAppTab = aAppTab;
            iScroller = aScroller;
            iHandlers = aAppTab.TabHandler;
            iContentData = aContentData;
            iControlProvider = aControlProvider;
            iIsPartialView = aIsPartialView;
            iScrollPosition = aScrollPosition;
            iFactory = aFactory;
            iContentOffset = aContentOffset;
            iNoDataText = aNoDataText;

            iContainer = iHandlers.HandlerOhJ.CreateContainer()
                .WithClass("view-common view-list view-list-full view-list-alternating");

            // The alphamap class is added whenever a factory is given, even if no map is later
            // built.
            if (aFactory != null) {
                iContainer.AddClass("alphamap");
            }

            // Receives true for full views and false for partial ones.
            iDataBindingWidget = new DataBindingWidget<IMediaDatum>(aAppTab, !aIsPartialView);
            iContainer.Add(iDataBindingWidget);

            iDimensionBinding = new Binding<IAppDimensions>(aAppTab.PlatformRunnerOptions.WatchableAppDimension, delegate(IAppDimensions size) {
                if(size.WindowDimensions != null && size.WindowDimensions.Size.Height != iScreenHeight) {
                    iScreenHeight = size.WindowDimensions.Size.Height;

                    // set up the number of rows being displayed.
                    // Default Track Height to 45, subtract 110 from available height to account for header and status area
                    Int32 rows = (Int32)Math.Ceiling(Math.Round(((Double)size.WindowDimensions.Size.Height - 110 ) / 45,0));

                    // Example: height 800 gives (800 - 110) / 45 = 15.33, rounded to 15 rows;
                    // height 826 gives 15.91, rounded to 16; Ceiling changes nothing after Round,
                    // and heights below 110 give zero or negative rows. The cache is that row
                    // count times the configured multiplier, truncated to an integer.
                    Int32 elements = (Int32)(rows * Config.CacheElementsMultipler);
                    if (iCacheElements != elements) {
                        iCacheElements = elements;
                        iAppTab.Log.Write("View List CacheElements : "+iCacheElements+"\n");

                        // Recreate ScrollingList for new Non-Default height settings
                        if (iList != null) {
                            // Only an existing list is recreated; otherwise the new count is used
                            // when the list is first created.
                            CreateListControl(iWatchableSnapshot);
                        }
                    }
                }
            });
        }

        public void Bind() {
            // SetDataProvider is passed as the callback that receives bound snapshots.
            iDataBindingWidget.Bind(iContentData, SetDataProvider);
        }

        public void Bind(Action<IWatchableSnapshot<IMediaDatum>, CancellationToken> aDataBound) {
            // Stored before binding so the hook is in place for the first snapshot.
            iDataBound = aDataBound;
            Bind();
        }

        private void SetDataProvider(IWatchableSnapshot<IMediaDatum> aWatchableSnapshot) {
            if(iDisposed) {
                return;
            }

            // A null snapshot is ignored: nothing changes and no hook runs.
            if (aWatchableSnapshot != null && aWatchableSnapshot != null) {

                // cache incase a Resize event occurs forcing the view to rebind
                iWatchableSnapshot = aWatchableSnapshot;

                // Cancel any pending gui updates when populating the List as its about to be recreated
                if (iCancellationTokenSource != null) {
                    iCancellationTokenSource.Cancel();
                    iCancellationTokenSource.Dispose();
                    iCancellationTokenSource = null;
                }
                iCancellationTokenSource = new CancellationTokenSource();

                // The first snapshot builds the list; later ones reuse it and only swap the
                // snapshot in the value provider.
                if (iList == null) {
                    CreateListControl(aWatchableSnapshot);
                }
                else {
                    iDatumValueProvider.Snapshot = aWatchableSnapshot;

                    // to repopulate after its been scrolled
                    if (iDatumValueProvider.ReadInProgress || iIndexMap != null || aWatchableSnapshot.Alpha == null) {
                        // The test above sees the index map from the previous snapshot, since it
                        // is destroyed only below; with no pending read, no old map and a non-null
                        // Alpha the list is not told of the new count here.
                        iList.ContentsChanged(aWatchableSnapshot.Total);
                    }
                }

                if (iDataBound != null)
                {
                    // Runs before the index map is rebuilt, with the fresh token.
                    iDataBound(aWatchableSnapshot, iCancellationTokenSource.Token);
                }
                if (iIndexMap != null) {
                    iFactory.destroyMap(iIndexMap);
                    iIndexMap = null;
                }

                // A map needs a factory, alphabetical index data on the snapshot, and strictly
                // more items than Config.AlphaMapDisplayThreshold.
                if (iFactory != null && aWatchableSnapshot.Alpha != null && aWatchableSnapshot.Total > Config.AlphaMapDisplayThreshold) {
                    iIndexMap = iFactory.createMap(aWatchableSnapshot.Alpha.ToList())
                            .WithClass("widget-alphamap common-text");

                    iIndexMap.IndexChange += delegate {
                        // Reads iList when the event fires, so after a resize it scrolls the
                        // recreated list.
                        iList.ScrollToIndex(iIndexMap.Index);
                    };

                    iIndexMap.Refresh();
                }

                if (!iIsPartialView) {
                    // The placeholder appears only for an empty snapshot and goes away once items
                    // exist.
                    ShowNoData(aWatchableSnapshot.Total == 0);
                }

            }
        }

        public void Refresh() {
            // Re-announces the item count and refreshes scroller and map only when list and
            // snapshot exist, but always reapplies the saved scroll position.
            if (iDatumValueProvider != null && iDatumValueProvider.Snapshot != null && iList != null) {
                iList.ContentsChanged(iDatumValueProvider.Snapshot.Total);

                if (iList.Scroller != null) {
                    iList.Scroller.Refresh();
                }

                if (iIndexMap != null) {
                    iIndexMap.Refresh();
                }
            }

            ScrollPosition = iScrollPosition;
        }

        public Int32 SelectedIndex {
            get {
                return iLastSelected;
            }

            // Setting requires the list to exist, since iList is dereferenced.
            set {
                T lSelectedChild;
                // Indexes the list cannot supply a control for are skipped; the index is still
                // recorded.
                if (iList.TryGetControl(value, out lSelectedChild)) {
                    lSelectedChild.Container.AddClass("common-text-active");
                }

                // The old index keeps its class when it equals the new one.
                if (iLastSelected != value && iList.TryGetControl(iLastSelected, out lSelectedChild)) {
                    lSelectedChild.Container.RemoveClass("common-text-active");
                }

                iLastSelected = value;
            }
        }

        private void CreateListControl(IWatchableSnapshot<IMediaDatum> aWatchableSnapshot) {

            if (iDisposed) {
                return;
            }

            // The old list is removed from the container before being replaced, as happens on
            // resize.
            if (iList != null) {
                Lib.Helper.FindAndRemoveChild(iContainer, iList);
                iList = null;
            }

            // A fresh value provider per list, so ReadInProgress starts false.
            iDatumValueProvider = new DatumValueProvider(aWatchableSnapshot, iHandlers);

            // ItemCount casts the snapshot total to Int32, and CachedElements uses the current
            // height-derived count.
            iList = iHandlers.HandlerOhJ.CreateDynamicList(iControlProvider, iDatumValueProvider
                    , iScroller, new JDynamicListOptions() {
                        BottomMargin = Config.kQuickControlSpacing,
                        ItemCount = (Int32)aWatchableSnapshot.Total,
                        RenderTimer = 50,
                        LookAhead = 15,
                        ItemWidth = 0,
                        ScrollThrottle = 100,
                        RefreshOnResize = true,
                        CachedElements = iCacheElements,
                        Height = "initial",
                        ContentOffset = iContentOffset,
                        // ohjv adds '-amber' suffix for listitem. Align content within ohj-list-item to enable line wrap for long text
                        ListItemCssClass = "ohjvcenter"
                    }).WithClass("full-width");

            // Image requests pause while scrolling and resume on ScrollEnd.
            iList.Scroller.ScrollStart += delegate {
                iAppTab.ImageScheduler.EnableRequests = false;
            };

            iList.Scroller.ScrollEnd += delegate(Object s, ScrollerEventArgs e) {
                // The final position is saved so recreation and Refresh restore it, then listeners
                // are told.
                iScrollPosition = e.Position;
                iAppTab.ImageScheduler.EnableRequests = true;
                RaiseScrollPositionChanged(e);
            };

            iContainer.Add(iList);

            iList.ContentsChanged(aWatchableSnapshot.Total);
            // Restores the saved position, so a list rebuilt after a resize keeps its place.
            iList.Scroller.Position = iScrollPosition;
        }

        public JDynamicList<T, IMediaDatum> List {
            get {
                return iList;
            }
        }

        public override void PreserveScrollPositionBeforeHide() {
            // Saves the live position for Refresh and list recreation to restore.
            iScrollPosition = ScrollPosition;
        }

        private void ShowNoData(Boolean aEnable) {
            // Adds the placeholder only if absent and removes it only if present, so repeated
            // calls change nothing.
            if (aEnable && iNoDataWidget == null) {
                iNoDataWidget = new NoDataWidget(iHandlers, iNoDataText);
                iContainer.Add(iNoDataWidget);
            }
            else if (!aEnable && iNoDataWidget != null) {
                Lib.Helper.FindAndRemoveChild(iContainer, iNoDataWidget);
                iNoDataWidget = null;
            }
        }

        public override void Dispose() {
            if (iDisposed) {
                throw new ObjectDisposedException("Double dispose of ViewTileLayoutDatum");
            }

            // Set first so callbacks running during or after disposal return early.
            iDisposed = true;
            
            if (iIndexMap != null) {
                iFactory.destroyMap(iIndexMap);
            }
            iIndexMap = null;

            base.Dispose();
            iDimensionBinding.Dispose();
            
            if (iCancellationTokenSource != null) {
                // Cancelling signals any work given the last token by the data-bound hook.
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource.Dispose();
                iCancellationTokenSource = null;
            }
        }
    }
}

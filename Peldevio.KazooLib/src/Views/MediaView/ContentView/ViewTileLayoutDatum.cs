/*
 * Shows IMediaDatum items as a virtualised tile grid through a dynamic list, with an optional
 * alphabetical index map and a no-data message. The constructor builds the container and a
 * window-size binding that derives how many elements the list caches. Nothing is bound until Bind
 * is called, after which each snapshot arrives at SetDataProvider. The first non-null snapshot
 * creates the list. Later snapshots swap the DatumValueProvider's snapshot, rebuild the index map
 * and toggle the message. Scrolling pauses image requests, and scroll end records the position and
 * raises the base class event. Dispose may run only once.
 */
using System;
using System.Linq;
using System.Threading;
using Peldevio.KazooLib.Lib;
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.Runner.Framework;
using Peldevio.KazooLib.Views.ContentView;
using Peldevio.KazooLib.Widgets;
using Peldevio.KazooLib.Lib.ContentData;

namespace Peldevio.KazooLib.Views.MediaView.ContentView
{
    public class ViewTileLayoutDatum<T> : DynamicView<T, IMediaDatum, IContainerControl>, IView
    {
         private Lib.AppTab iAppTab;
        private TabHandlers iHandlers;
        private NoDataWidget iNoDataWidget;
        /// <summary>
        /// Set by Dispose; SetDataProvider, Refresh and CreateListControl return early once it is
        /// true.
        /// </summary>
        private bool iDisposed;
        private DatumValueProvider iDatumValueProvider;
        private ISnapshotProvider<IMediaDatum> iContentData;
        private IDynamicListControlProvider<T, IMediaDatum> iControlProvider;
        private Action<IWatchableSnapshot<IMediaDatum>, CancellationToken> iDataBound;
        private CancellationTokenSource iCancellationTokenSource;
        private DataBindingWidget<IMediaDatum> iDataBindingWidget;
        /// <summary>
        /// Latest non-null snapshot, kept so a resize can rebuild the list with it.
        /// </summary>
        private IWatchableSnapshot<IMediaDatum> iWatchableSnapshot;
        /// <summary>
        /// Elements the dynamic list caches, derived from window size; stays 0 until the first size
        /// callback with window dimensions.
        /// </summary>
        private int iCacheElements;
        private double iScreenHeight;
        private double iScreenWidth;
        private Binding<IAppDimensions> iDimensionBinding;
        private JIndexMap iIndexMap;
        private IScroller iScroller;
        private int iWidthOffset;
        private IIndexMapFactory iFactory;
        private string iNoDataText;
        private int iContentOffset;

        public ViewTileLayoutDatum(Lib.AppTab aAppTab, IScroller aScroller, ISnapshotProvider<IMediaDatum> aContentData, IDynamicListControlProvider<T, IMediaDatum> aControlProvider , int aScrollPosition, Action<int> aScrollPositionChanged, IIndexMapFactory aFactory, int aContentOffset, int aWidthOffset, string aNoDataText) : base(aScrollPositionChanged)
        {
            iAppTab = aAppTab;
            iNoDataText = aNoDataText;
            iScroller = aScroller;
            iHandlers = aAppTab.TabHandler;
            iContentData = aContentData;
            iControlProvider = aControlProvider;
            iScrollPosition = aScrollPosition;
            iWidthOffset = aWidthOffset;
            iFactory = aFactory;
            iContentOffset = aContentOffset;

            iContainer = iHandlers.HandlerOhJ
                                  .CreateContainer()
                                  .WithClass("view-tile-container");

            // A factory means an index map may be shown, so the container gets the "alphamap"
            // class up front even if no map is later built.
            if(aFactory != null)
            {
                iContainer.AddClass("alphamap");
            }

            iDataBindingWidget = new DataBindingWidget<IMediaDatum>(aAppTab, true);
            iContainer.Add(iDataBindingWidget);

            iDimensionBinding = new Binding<IAppDimensions>(aAppTab.PlatformRunnerOptions.WatchableAppDimension,
                                          size =>
                                          {
                                              if (size.WindowDimensions != null)
                                              {
                                                  // Only an actual change of width or height
                                                  // recomputes the cache size.
                                                  if (size.WindowDimensions.Size.Width != iScreenWidth || size.WindowDimensions.Size.Height != iScreenHeight)
                                                  {
                                                      iScreenWidth = size.WindowDimensions.Size.Width;
                                                      iScreenHeight = size.WindowDimensions.Size.Height;
                                                      // Rows assume about 110 of height is taken elsewhere
                                                      // and 250 per tile. For 1024x768: rows =
                                                      // round(658/250 = 2.63) = 3, columns = round(4.10) =
                                                      // 4, so 12 times the multiplier. Math.Round rounds
                                                      // halves to even, so 2.5 gives 2; the Ceiling of an
                                                      // already rounded value changes nothing.
                                                      var rows = (int)Math.Ceiling(Math.Round((size.WindowDimensions.Size.Height - 110) / 250, 0));
                                                      var columns = (int)Math.Ceiling(Math.Round((size.WindowDimensions.Size.Width) / 250, 0));
                                                      var numCacheElements = (int) (rows * columns * Config.CacheElementsMultipler);

                                                      if (iCacheElements != numCacheElements)
                                                      {
                                                          iCacheElements = numCacheElements;
                                                          iAppTab.Log.Write("View Tile CacheElements : " + iCacheElements + "\n");
                                                          // CachedElements is only passed when a list is
                                                          // created, so an existing list is rebuilt from the
                                                          // last snapshot. A non-null iList implies
                                                          // iWatchableSnapshot was set first in
                                                          // SetDataProvider.
                                                          if (iList != null)
                                                              CreateListControl(iWatchableSnapshot);
                                                      }
                                                  }
                                              }
                                          });
        }

        public void Bind()
        {
            // Each delivered snapshot goes to SetDataProvider; until this is called the view stays
            // empty.
            iDataBindingWidget.Bind(iContentData, SetDataProvider);
        }

        public void Bind(Action<IWatchableSnapshot<IMediaDatum>, CancellationToken> aDataBound)
        {
            // Stored before binding so the first snapshot is reported too.
            iDataBound = aDataBound;
            Bind();
        }

        private void SetDataProvider(IWatchableSnapshot<IMediaDatum> aWatchableSnapshot)
        {
            iAppTab.Log.Write("View Tile - New snapshot\n");

            // Snapshots after disposal are logged and ignored; a null snapshot changes nothing,
            // keeping the current list, map and message.
            if (iDisposed)
                return;

            if (aWatchableSnapshot != null)
            {
                iWatchableSnapshot = aWatchableSnapshot;

                // The old source is cancelled and disposed, so tokens already handed to iDataBound
                // become cancelled.
                if (iCancellationTokenSource != null)
                {
                    iCancellationTokenSource.Cancel();
                    iCancellationTokenSource.Dispose();
                    iCancellationTokenSource = null;
                }

                iCancellationTokenSource = new CancellationTokenSource();


                // Setup DatumValueProvider
                if (iList == null)
                {
                    // Only the first snapshot, or a resize rebuild, creates a list; later
                    // snapshots reuse it.
                    CreateListControl(aWatchableSnapshot);
                }
                else
                {
                    iDatumValueProvider.Snapshot = aWatchableSnapshot;

                    // The list is told the new total only if the provider is mid-read, a map from
                    // the previous snapshot still exists, or the snapshot has no Alpha.
                    if (iDatumValueProvider.ReadInProgress || iIndexMap != null || aWatchableSnapshot.Alpha == null)
                    {
                        iList.ContentsChanged(aWatchableSnapshot.Total);
                    }
                }

                // Call back with data
                if (iDataBound != null)
                    iDataBound(aWatchableSnapshot, iCancellationTokenSource.Token);

                // IndexMap
                if (iIndexMap != null)
                {
                    // A map is only created through iFactory, so iFactory is non-null whenever a
                    // map exists.
                    iFactory.destroyMap(iIndexMap);
                    iIndexMap = null;
                }

                // Requires a factory, Alpha data and a Total strictly above
                // Config.AlphaMapDisplayThreshold; a count equal to the threshold gets no map.
                if (iFactory != null && aWatchableSnapshot.Alpha != null && aWatchableSnapshot.Total > Config.AlphaMapDisplayThreshold)
                {
                    iIndexMap = iFactory.createMap(aWatchableSnapshot.Alpha.ToList()).WithClass("widget-alphamap common-text");
                    iIndexMap.IndexChange += (s, e) =>
                    {
                        // Reads the field when fired, scrolling to the index the map currently
                        // holds.
                        iList.ScrollToIndex(iIndexMap.Index);
                    };
                    iIndexMap.Refresh();
                }

                // An empty snapshot hides the list behind the message; a non-empty one brings it
                // back.
                ShowNoData(aWatchableSnapshot.Total == 0);
            }
        }

        public override void PreserveScrollPositionBeforeHide()
        {
            // Saves the live position so the next Refresh restores it.
            iScrollPosition = ScrollPosition;
        }

        public void Refresh()
        {
            if (iDisposed)
                return;

            // The total and the map are only refreshed when a provider with a snapshot and a list
            // exist; the scroll position is reapplied in every case.
            if (iDatumValueProvider != null && iDatumValueProvider.Snapshot != null && iList != null)
            {
                iList.ContentsChanged(iDatumValueProvider.Snapshot.Total);
                if (iIndexMap != null)
                    iIndexMap.Refresh();
            }
            ScrollPosition = iScrollPosition;
        }

        private void CreateListControl(IWatchableSnapshot<IMediaDatum> aWatchableSnapshot)
        {
            // Create
            if (iDisposed)
                return;

            // On a rebuild the old list is taken out of the container before the new one and its
            // fresh DatumValueProvider replace it.
            if (iList != null)
            {
                Lib.Helper.FindAndRemoveChild(iContainer, iList);
                iList = null;
            }

            iDatumValueProvider = new DatumValueProvider(aWatchableSnapshot, iHandlers);
            iList = iHandlers.HandlerOhJ.CreateDynamicList<T, IMediaDatum>(
                iControlProvider,
                iDatumValueProvider,
                iScroller,
                new JDynamicListOptions
                {
                    BottomMargin = Config.kQuickControlSpacing,
                    ItemCount = (int)aWatchableSnapshot.Total,
                    ItemWidth = 220,
                    LookAhead = 4,
                    RenderTimer = 250,
                    ScrollThrottle = 100,
                    CachedElements = iCacheElements,
                    RefreshOnResize = true,
                    AutoFit = true,
                    Height = "initial",
                    ViewportWidthOffset = iWidthOffset,
                    ContentOffset = iContentOffset
                }
                );
            iList.Scroller.ScrollStart += (s, e) =>
                                              {
                                                  // Image requests are paused for the duration of a
                                                  // scroll and re-enabled at its end.
                                                  iAppTab.ImageScheduler.EnableRequests = false;
                                              };
            iList.Scroller.ScrollEnd += (s, e) =>
                                            {
                                                // The final position is stored before the base event
                                                // fires, so handlers and later rebuilds see the same
                                                // offset.
                                                iScrollPosition = e.Position;
                                                iAppTab.ImageScheduler.EnableRequests = true;
                                                RaiseScrollPositionChanged(e);
                                            };
            iContainer.Add(iList);
            // The list is added and given its count before the stored position is applied, so the
            // offset lands on populated content.
            iList.ContentsChanged(aWatchableSnapshot.Total);
            iList.Scroller.Position = iScrollPosition;
        }

        public void ScrollToIndex(int aIndex)
        {
            // Needs a list, which exists only after the first non-null snapshot.
            iList.ScrollToIndex(aIndex);
        }

        private void ShowNoData(bool aEnable)
        {
            // At most one message widget exists. iList is always set here because SetDataProvider
            // creates it before calling this.
            if (aEnable && iNoDataWidget == null)
            {
                iNoDataWidget = new NoDataWidget(iHandlers, iNoDataText);
                iContainer.Add(iNoDataWidget);
                iList.Visible = false;
            }
            else if (!aEnable && iNoDataWidget != null)
            {
                Lib.Helper.FindAndRemoveChild(iContainer, iNoDataWidget);
                iNoDataWidget = null;
                iList.Visible = true;
            }
        }

        public override void Dispose()
        {
            // Dispose control
            if (iDisposed)
                throw new ObjectDisposedException("Double dispose of ViewTileLayoutDatum");

            // Set first so size callbacks or snapshots arriving during teardown stop at their
            // iDisposed checks.
            iDisposed = true;

            if (iIndexMap != null)
            {
                // The map is handed back to its factory before the base disposal.
                iFactory.destroyMap(iIndexMap);
                iIndexMap = null;
            }

            base.Dispose();

            // Ends size callbacks so no list rebuild is attempted afterwards.
            iDimensionBinding.Dispose();

            if (iCancellationTokenSource != null)
            {
                // Cancels the token last given to iDataBound before the source is disposed.
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource.Dispose();
                iCancellationTokenSource = null;
            }
        }
    }
}

/*
 * Builds a scrollable track list for one container: a header (a TuneIn header for the TuneIn
 * service, otherwise one with a subtitle link) sits in a scroller, and the snapshot provider's
 * Bind callback supplies the data. An empty snapshot shows a no-data widget; the first non-empty
 * one creates the dynamic list and later ones replace the list's data. When no datum was given,
 * the first item is read and used as the datum before the list and header are built. A
 * display-size binding tracks the screen height, and Dispose sets a flag that the data callbacks
 * check.
 */
using System;
using Peldevio.KazooLib.Lib;
using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Widgets;
using System.Linq;
using System.Collections.Generic;
using Peldevio.KazooLib.Views.ContentItemView;
using Peldevio.KazooLib.Views.ControlProviders;
using System.Threading;
using CyreTro.Runner.Framework;

namespace Peldevio.KazooLib.Views.MediaView.ContentView
{
    public abstract class ViewTracksContainer
        : DynamicView<DatumListWidget, IMediaDatum, IContainerControl>
        , Peldevio.KazooLib.Views.ContentView.IView
    {
        protected readonly ISearcher iSearcher;
        protected readonly AppTab iAppTab;
        protected readonly TabHandlers iHandlers;
        protected readonly ITag iParentTag;

        private readonly IProxyMediaEndpoint iMediaEndpoint;
        protected IMediaDatum iMediaDatum;

        /// <summary>
        /// Shown by ShowNoData with "No results returned"; distinct from iNoDataWidget, which
        /// SetDataProvider uses for empty snapshots.
        /// </summary>
        private NoDataWidget iNoDataContainer;
        private bool iDisposed;
        private DatumValueProvider iDatumValueProvider;
        protected IContentBrowser iBrowser;
        private NoDataWidget iNoDataWidget;
        private IWatchable<IRoomController> iWatchableCurrentRoom;
        private IMediaDatum iParentMediaDatum;
        private DatumListItemControlProvider iControlProvider;
        /// <summary>
        /// Derived from the display height in the dimension binding and logged whenever it changes.
        /// </summary>
        private int iCacheElements;
        /// <summary>
        /// Last height seen; the binding recomputes only when the height differs.
        /// </summary>
        private double iScreenHeight;
        private Binding<IAppDimensions> iDimensionBinding;
        private readonly Action<IMediaDatum> iShowMetadata;
        private readonly JScroller iScroller;
        protected readonly Peldevio.KazooLib.Views.ContentView.EndpointContainerViewHeader iHeader;
        private readonly IPlaylistsController iPlaylists;
        private readonly IMediaEndpointFavouritesManager iFavouritesManager;
        private readonly uint iImageSize;
        /// <summary>
        /// Snapshot awaiting the first-item read; non-null means that read is in flight, and the
        /// latest snapshot replaces it.
        /// </summary>
        private IWatchableSnapshot<IMediaDatum> iPendingSnapshot;

        public ViewTracksContainer(AppTab aAppTab, IContentBrowser aBrowser, IMediaDatum aMediaDatum, Peldevio.KazooLib.Views.ContentView.ISnapshotProvider<IMediaDatum> aContentData, IWatchable<IRoomController> aWatchableCurrentRoom, ITag aParentTag, IMediaDatum aParentMediaDatum, int aScrollPosition, IProxyMediaEndpoint aMediaEndpoint, Action<int> aScrollPositionChanged, ISearcher aSearcher, uint aImageSize, Action<IMediaDatum> aShowMetadata, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager)
            : base(aScrollPositionChanged)
        {
            iAppTab = aAppTab;
            iBrowser = aBrowser;
            iHandlers = aAppTab.TabHandler;
            iContainer = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("view-album", "full-height");
            iMediaDatum = aMediaDatum;
            iWatchableCurrentRoom = aWatchableCurrentRoom;
            iParentMediaDatum = aParentMediaDatum;
            iParentTag = aParentTag;
            iScrollPosition = aScrollPosition;
            iSearcher = aSearcher;
            iMediaEndpoint = aMediaEndpoint;
            iShowMetadata = aShowMetadata;
            iPlaylists = aPlaylists;
            iFavouritesManager = aFavouritesManager;
            iImageSize = aImageSize;
            iScroller = iHandlers.HandlerOhJ.CreateScroller(new CyreTro.Org.JScrollerOptions());
            // The TuneIn service gets its own header type, which SetDataProvider later casts back
            // to.
            if (aMediaEndpoint.Id == Peldevio.KazooLib.Services.TuneInService.kServiceId)
            {
                iHeader = new Peldevio.KazooLib.Views.ContentView.TuneInEndpointContainerViewHeader(aAppTab, aWatchableCurrentRoom, aMediaEndpoint, aMediaDatum, aImageSize, aPlaylists, iFavouritesManager, iScroller, iShowMetadata);
            }
            else
            {
                iHeader = new Peldevio.KazooLib.Views.ContentView.EndpointContainerViewHeaderWithSubtitleLink(aAppTab, aWatchableCurrentRoom, aMediaEndpoint, aMediaDatum, aImageSize, iSearcher, aParentTag, aPlaylists, iFavouritesManager, iScroller, iShowMetadata);
            }

            // The header goes into the scroller first, so the list added in CreateListControl sits
            // below it.
            iScroller.Add(iHeader);
            iScroller.Init();
            iContainer.Add(iScroller);

            aContentData.Bind(delegate(IWatchableSnapshot<IMediaDatum> snapshot)
            {
                SetDataProvider(snapshot);

                // When no datum is known yet, the header is filled after the first-item read.
                if (iMediaDatum != null || snapshot.Total == 0)
                {
                    UpdateHeader();
                }
            });


            // Example: an 800-pixel-high display gives (800 - 110) / 45 = 15.33, rounded to 15
            // rows, then multiplied by Config.CacheElementsMultipler and truncated. Nothing is
            // recomputed when DisplaySize is null or the height is unchanged.
            iDimensionBinding = new Binding<IAppDimensions>(aAppTab.PlatformRunnerOptions.WatchableAppDimension, delegate(IAppDimensions size)
            {
                if(size.DisplaySize != null && size.DisplaySize.Height != iScreenHeight)
                {
                    iScreenHeight = size.DisplaySize.Height;
                    var numberElements = (int)Math.Ceiling(Math.Round((((double)size.DisplaySize.Height) - 110) / 45, 0));
                    var cacheElements = (int)(numberElements * Config.CacheElementsMultipler);

                    if (iCacheElements != cacheElements)
                    {
                        iCacheElements = cacheElements; 
                        aAppTab.Log.Write("ViewTracksContainer CacheElements : " + iCacheElements + "\n");
                    }
                }
            });
        }

        /// <summary>
        /// Artwork comes from iMediaDatum with Config.kDefaultAlbumImage as fallback; the subclass
        /// hooks then fill the text, and the spinner is hidden only after all of them.
        /// </summary>
        private void UpdateHeader()
        {
            iHeader.ImageUri = Helper.GetArtwork(iAppTab.Network, iAppTab.Log, iMediaDatum, iImageSize, Config.kDefaultAlbumImage);

            SetTitle();
            SetSubTitle();
            SetDescription();

            iHeader.HideSpinner();
        }

        protected abstract void SetDescription();
        protected abstract void SetTitle();
        protected abstract void SetSubTitle();

        /// <summary>
        /// Does nothing after Dispose. Otherwise it resends the current snapshot total to the list
        /// and restores the saved scroll position; either step is skipped while no list exists.
        /// </summary>
        public void Refresh()
        {

            if(iDisposed)
            {
                return;
            }
            if (iDatumValueProvider != null && iDatumValueProvider.Snapshot != null && iList != null)
            {
                iList.ContentsChanged(iDatumValueProvider.Snapshot.Total);
            }
            if(iList != null)
            {
                iList.Scroller.Position = iScrollPosition;
            }
        }

        private void SetDataProvider(IWatchableSnapshot<IMediaDatum> aSnapshot)
        {
            if (iDisposed)
            {
                return;
            }

            // Any earlier empty-snapshot widget is removed first, so repeated snapshots never
            // stack widgets.
            if(iNoDataWidget != null)
            {
                iContainer.FindAndRemoveChild(iNoDataWidget);
                iNoDataWidget = null;
            }

            // An empty snapshot shows the widget and builds no list; an existing list is left in
            // place with its old data.
            if (aSnapshot.Total == 0)
            {
                iNoDataWidget = new NoDataWidget(iHandlers, "No tracks available");

                iContainer.Add(iNoDataWidget);
                return;
            }

            // Only the first non-empty snapshot creates the list; later ones swap into the
            // existing value provider and resize the list.
            if(iList == null)
            {
                if (iMediaDatum != null)
                {
                    CreateListControl(aSnapshot);
                    if (iMediaEndpoint.Id == Peldevio.KazooLib.Services.TuneInService.kServiceId)
                    {
                        ((Peldevio.KazooLib.Views.ContentView.TuneInEndpointContainerViewHeader)iHeader).SetPlayState(new List<IMediaDatum>() { iMediaDatum });
                    }
                }
                else
                {
                    // Example: snapshots A then B arrive before the read of A's first item
                    // returns; B replaces A as pending, no second read starts, and the list is
                    // built from B with A's first item as the datum.
                    bool reading = iPendingSnapshot != null;
                    iPendingSnapshot = aSnapshot;
                    if (!reading)
                    {
                        aSnapshot.Read(0, 1, CancellationToken.None, delegate(IWatchableFragment<IMediaDatum> fragment)
                        {
                            var snapshot = iPendingSnapshot;
                            iPendingSnapshot = null;
                            // First() has an item because only snapshots with a non-zero Total
                            // start this read.
                            iMediaDatum = fragment.Data.First();
                            CreateListControl(snapshot);
                            UpdateHeader();
                        });
                    }
                }
            }
            else
            {
                iDatumValueProvider.Snapshot = aSnapshot;
                iList.ContentsChanged(aSnapshot.Total);
            }
        }

        private void CreateListControl(IWatchableSnapshot<IMediaDatum> aSnapshot)
        {
            // Rows use a single-item selection manager and receive the parent tag and parent
            // datum.
            iControlProvider = new DatumListItemControlProvider(iAppTab, iWatchableCurrentRoom, false, true, false, iBrowser, iSearcher, iMediaEndpoint, iShowMetadata, new SingleItemListSelectionManager(), iPlaylists, iFavouritesManager, iScroller, iParentTag, iParentMediaDatum);
            iDatumValueProvider = new DatumValueProvider(aSnapshot, iHandlers);

            // ItemCount starts at the snapshot total; later changes arrive through
            // ContentsChanged.
            iList = iHandlers.HandlerOhJ.CreateDynamicList(
                iControlProvider,
                iDatumValueProvider,
                iScroller,
                new JDynamicListOptions()
                {
                    BottomMargin = Config.kQuickControlSpacing,
                    ItemCount = (int)aSnapshot.Total,
                    RenderTimer = 10,
                    CachedElements = 200,
                    ScrollThrottle = 20,
                    LookAhead = 8
                }).WithClass("full-width", "view-list-alternating");

            ShowNoData(aSnapshot.Total == 0);
            iScroller.Add(iList);
            // Each scroll end stores the position, which Refresh restores, and passes it on
            // through RaiseScrollPositionChanged.
            iScroller.ScrollEnd += new EventHandler<ScrollerEventArgs>((s, e) =>
            {
                iScrollPosition = e.Position;
                RaiseScrollPositionChanged(e);
            });

            iList.ContentsChanged(aSnapshot.Total);
        }

        /// <summary>
        /// When enabled and no widget exists, adds one "No results returned" widget; when disabled,
        /// removes any existing one.
        /// </summary>
        private void ShowNoData(bool aEnable)
        {
            if (aEnable && iNoDataContainer == null)
            {
                iNoDataContainer = new NoDataWidget(iHandlers, "No results returned");

                iContainer.Add(iNoDataContainer);
            }
            else if (iNoDataContainer != null)
            {
                iContainer.FindAndRemoveChild(iNoDataContainer);
                iNoDataContainer = null;
            }
        }

        public override void Dispose()
        {
            // The flag is set first so callbacks arriving after disposal return early. The list
            // and the header release their rows' and the album's track actions.
            iDisposed = true;
            base.Dispose();
            // Stops further display-size callbacks.
            iDimensionBinding.Dispose();
            iHeader.Dispose();
            // The list exists only once a non-empty snapshot has arrived.
            if (iList != null)
            {
                iList.Dispose();
            }
        }

    }
}

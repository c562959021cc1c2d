using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyreTro.Os.App;
using System.Threading.Tasks;

namespace CyreTro.Org
{
    /// <summary>
    /// The options used to configure a <see cref="CyreTro.Org.JDynamicListGroup"/>
    /// </summary>
    public class JDynamicListGroupOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CyreTro.Org.JDynamicListGroup"/> class.
        /// </summary>
        public JDynamicListGroupOptions()
        {
            // By default there is no item count, no fixed item size and no height offsets, with 50
            // pooled DOM elements. Pointers use native scrolling and touch uses iscroll.
            LookAhead               = 4;
            ScrollThrottle          = 50;
            RenderTimer             = 100;
            RenderBatchSize         = 4;
            ItemHeight              = 0;
            ItemWidth               = 0;
            BottomMargin            = 0;
            ItemCount               = 0;
            ListItemCssClass        = string.Empty;
            CachedElements          = 50;
            RefreshOnResize         = true;
            AutoFit                 = false;            
            PointerScroller         = "native";
            TouchScroller           = "iscroll";
            ContentOffset           = 0;
            ItemHeights             = new int[]{};
            ContentHeight           = 0;
        }

        /// <summary>
        /// Gets or sets the look ahead, which is the number of screens rotating initially and on scrolling.
        /// </summary>
        /// <value>
        /// The look ahead.
        /// </value>
        public int LookAhead { get; set; }

        /// <summary>
        /// Gets or sets the scroll throttle.
        /// </summary>
        /// <value>
        /// The scroll throttle.
        /// </value>
        public int ScrollThrottle { get; set; }

        /// <summary>
        /// Gets or sets the render timer.
        /// </summary>
        /// <value>
        /// The render timer.
        /// </value>
        public int RenderTimer { get; set; }

        /// <summary>
        /// Gets or sets the size of the render batch.
        /// </summary>
        /// <value>
        /// The size of the render batch.
        /// </value>
        public int RenderBatchSize { get; set; }

        /// <summary>
        /// Gets or sets the height of the item.
        /// </summary>
        /// <value>
        /// The height of the item.
        /// </value>
        public int ItemHeight { get; set; }

        /// <summary>
        /// Gets or sets the width of the item.
        /// </summary>
        /// <value>
        /// The width of the item.
        /// </value>
        public int ItemWidth { get; set; }

        /// <summary>
        /// Gets or sets the bottom margin.
        /// </summary>
        /// <value>
        /// The bottom margin.
        /// </value>
        public int BottomMargin { get; set; }

        /// <summary>
        /// Gets or sets the height of the content.
        /// </summary>
        /// <value>
        /// The height of the content.
        /// </value>
        public string Height { get; set; }

        /// <summary>
        /// Gets or sets the total number of items to show
        /// </summary>
        /// <value>
        /// The total number of items.
        /// </value>
        public int ItemCount { get; set; }

        /// <summary>
        /// Gets or sets the list item CSS class.
        /// </summary>
        /// <value>
        /// The list item CSS class.
        /// </value>
        public string ListItemCssClass { get; set; }

        /// <summary>
        /// Gets or sets the number of cache elements to create in dom and rotate.
        /// </summary>
        /// <value>
        /// The cached elements.
        /// </value>
        public int CachedElements { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to refresh on resize. 
        /// </summary>
        /// <value>
        /// <c>true</c> if refresh on resize; otherwise, <c>false</c>.
        /// </value>
        public bool RefreshOnResize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to auto fit.
        /// </summary>
        /// <value>
        /// <c>true</c> if auto fit; otherwise, <c>false</c>.
        /// </value>
        public bool AutoFit { get; set; }
        
        /// <summary>
        /// Gets or sets the touch scroller.
        /// </summary>
        /// <value>
        /// The touch scroller.
        /// </value>
        public string TouchScroller {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the offset from the top of the page to where the content windows starts 
        /// </summary>
        /// <value>
        /// The content offset.
        /// </value>
        /// <remarks>
        /// This is required if you cant control the relative height of the views in that page or
        /// if it just difficult to setup otherwise and you just want it to work!
        /// </remarks>
        public int ContentOffset {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the pointer scroller.
        /// </summary>
        /// <value>
        /// The pointer scroller.
        /// </value>
        public string PointerScroller
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the viewport width offset.
        /// </summary>
        /// <value>
        /// The viewport width offset.
        /// </value>
        public int ViewportWidthOffset {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the viewport height offset.
        /// </summary>
        /// <value>
        /// The viewport height offset.
        /// </value>
        public int ViewportHeightOffset {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the height of the items of the content.
        /// </summary>
        /// <value>
        /// The height of the items.
        /// </value>
        public int[] ItemHeights {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the height of the content.
        /// </summary>
        /// <value>
        /// The height of the content.
        /// </value>
        public int ContentHeight {
            get;
            set;
        }

        
    }

    /// <summary>
    /// A control which displays items of type <c>TControl</c> from a <see cref="IDynamicListValueProvider"/>.
    /// </summary>
    public class JDynamicListGroup<TControl, TValue> :
        JContainerControl
    {
        /// <summary>
        /// Options are serialised into data attributes. Booleans and scroller names are lower-cased
        /// so the browser side sees "true"/"false". Scroll position is never preserved.
        /// </summary>
        internal JDynamicListGroup(IModuleControl aModuleControl, IWatchableThread aWatchableThread, IDynamicListGroupControlProvider<TControl, TValue> aControlProvider, IDynamicListValueProvider<TValue> aValueProvider, IScroller aScroller, JDynamicListGroupOptions aOptions) :
            base(ControlArgs.DataElement(aModuleControl, "div", "ohj", "ohjdynamiclistgroup", "height", aOptions.Height, "itemcount", aOptions.ItemCount.ToString(), "rendertimer", aOptions.RenderTimer.ToString(), "scrollthrottle", aOptions.ScrollThrottle.ToString(), "listitemcssclass", aOptions.ListItemCssClass, "contentheight", aOptions.ContentHeight.ToString(), "bottommargin", aOptions.BottomMargin.ToString(), "domslots", aOptions.CachedElements.ToString(), "refreshonresize", aOptions.RefreshOnResize.ToString().ToLower(), "autofit", aOptions.AutoFit.ToString().ToLower(), "pointerscroller",aOptions.PointerScroller.ToString().ToLower() ,"touchscroller",aOptions.TouchScroller.ToString().ToLower() ,"contentoffset", aOptions.ContentOffset.ToString(), "preservescrollposition", "false", "scrollerid", aScroller.Id))
        {
            iScroller = aScroller;
            ControlRegisterEventHandler("listscroll", OnListScroll);
            ControlRegisterEventHandler("sizechanged", OnSizeChanged);
            // The doubled braces are string.Format escapes for literal JavaScript braces.
            ControlEval(string.Format(@"{0}.on('listscroll',function(e, obj) {{xappforms.tx('{1}', 'listscroll',[['scroll', obj.scroll]]);}});", iSelector, Id));
            ControlEval(string.Format(@"{0}.on('sizechanged',function(e, obj) {{xappforms.tx('{1}', 'sizechanged',[['viewportHeight',obj.viewportHeight]]);}});", iSelector, Id));

            // The scroller is refreshed and the element initialised before the contents are built.
            // Building the contents pushes every pooled control into its ring slot through
            // setItem.
            aScroller.Refresh();
            Init();

            iContents = new DynamicListGroupContents<TControl, TValue>(
                aWatchableThread,
                aOptions.CachedElements,
                aOptions.ItemCount,
                aControlProvider,
                aValueProvider,
                (ringIndex, control) =>
                {
                    // ringIndex is the pool slot, not the list index.
                    DoOhjAction("setItem", ringIndex, control.Id.JquerySelector());
                },
                (index, posX, posY) =>
                {
                    // Positions list item "index" at the given coordinates.
                    DoOhjAction("showItem", index, posX, posY);
                },
                aOptions.ItemHeights
            );
            iItemCount      = aOptions.ItemCount;
            iItemHeights    = aOptions.ItemHeights;
            iContentHeight  = aOptions.ContentHeight;

        }

        /// <summary>
        /// Updates the number of items and repopulates the list from the start
        /// </summary>
        /// <param name='aCount'>
        /// The number of items the list should have
        /// </param>
        public void ContentsChanged(uint aCount, uint aContentHeight, int[] aItemHeights)
        {
            // The update is applied only when Init() returns false and the control is Visible.
            // Otherwise the new count, heights and content height are not stored.
            if (!Init())
            {
                if (Visible)
                {
                    iItemCount      = (int)aCount;
                    iItemHeights    = aItemHeights;
                    iContentHeight  = (int)aContentHeight;
                    // The browser list is refreshed before pending loads are discarded, then the
                    // scroller is refreshed for the new content height.
                    DoOhjAction("refresh", aCount, aContentHeight);
                    iContents.InvalidateList((int)aCount,iItemHeights);

                    if (iScroller != null)
                    {
                        iScroller.Refresh();                        
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether or not the control for an item is still loaded in the list.
        /// </summary>
        public bool TryGetControl(int aIndex, out TControl aControl)
        {
            return iContents.TryGetControl(aIndex, out aControl);
        }
        
        /// <summary>
        /// Scroll the list to the specified aIndex.
        /// </summary>
        /// <param name='aIndex'>
        /// The aIndex to scroll to.
        /// </param>
        public void ScrollToIndex(int aIndex){
            DoOhjAction("scrollToIndex",aIndex);
        }
        
        /// <summary>
        /// Sets the visiblity state of an item in the list
        /// </summary>
        /// <param name='aIndex'>
        /// A index to 
        /// </param>
        /// <param name='isVisble'>
        /// Is visble.
        /// </param>
        public void SetItemVisibility(int aIndex, bool isVisble){
            DoOhjAction("setItemVisibility",aIndex, isVisble.ToString().ToLower());
        }
        
        /// <summary>
        /// Moves the item at the specified aIndex by setting its position.
        /// </summary>
        /// <param name='aIndex'>
        /// A index.
        /// </param>
        /// <param name='aPosY'>
        /// A position y.
        /// </param>
        public void MoveItem(int aIndex, int aPosY){
            MoveItem(aIndex,aPosY,false);
        }
        
        /// <summary>
        /// Moves the item.
        /// </summary>
        /// <param name='aIndex'>
        /// A index.
        /// </param>
        /// <param name='aPosY'>
        /// A position y.
        /// </param>
        /// <param name='aNoAnimate'>
        /// A no animate.
        /// </param>
        public void MoveItem(int aIndex, int aPosY, bool aNoAnimate){
            DoOhjAction("moveItem",aIndex,0,aPosY,aNoAnimate.ToString().ToLower());
        }
        
        /// <summary>
        /// Reorders the item.
        /// </summary>
        /// <param name='aItemHeight'>
        /// A item height.
        /// </param>
        /// <param name='aFromIndex'>
        /// A from index.
        /// </param>
        /// <param name='aToIndex'>
        /// A to index.
        /// </param>
        public void ReorderItem(int aItemHeight, int aFromIndex, int aToIndex){            
            Console.WriteLine(aFromIndex + " " + aToIndex);
            // Shifts the items between the two indices by aItemHeight from their stored offsets.
            // Example: offsets [0,50,100], height 50, from 0 to 2 moves items 0 and 1 to 50 and
            // 100. The item at aToIndex is not moved, and equal indices move nothing.
            if (aToIndex > aFromIndex)
            {                
                for(int i = aFromIndex; i < aToIndex; i++){
                    Console.WriteLine("Move :"+i +" "+ (iItemHeights[i]+aItemHeight));
                    DoOhjAction("moveItem",i,0,iItemHeights[i]+aItemHeight);
                }
            }
            else if (aToIndex < aFromIndex)
            {              
                // Moving up shifts items aFromIndex down to aToIndex+1 back by aItemHeight.
                for(int i = aFromIndex; i > aToIndex; i--){
                    Console.WriteLine("Move :"+i);
                    DoOhjAction("moveItem",i,0,iItemHeights[i]-aItemHeight);
                }
            }
            
        }
        
        /// <summary>
        /// Releases all resources used by the <see cref="CyreTro.Org.JDynamicListGroup"/> object.
        /// </summary>
        public override void Dispose()
        {
            iContents.Dispose();
            base.Dispose();
        }
        
        /// <summary>
        /// Gets the scroller the control is using
        /// </summary>
        /// <value>
        /// The scroller associated with this list
        /// </value>
        public IScroller Scroller
        {
            get
            {
                return iScroller;
            }
        }

        private readonly DynamicListGroupContents<TControl, TValue> iContents;
        private IScroller iScroller;
        private int iItemCount;
        private int iViewportHeight;
        private int iContentHeight;
        private int[] iItemHeights; 
        
        /// <summary>
        /// iItemHeights holds each item's top offset. The start is the item with top &lt; scroll
        /// &lt;= next top; the end is the first item whose top is more than the viewport height
        /// past the start's top, or the last item. A scroll at or above the first offset leaves
        /// 0,0. Example: offsets [0,50,100,150], viewport 80, scroll 60 gives start 1 and end 3.
        /// </summary>
        private void GetViewPortIndex (int aScroll, out int aStartIndex, out int aEndIndex)
        {
            if (iItemHeights.Length > 0)
            {
                aStartIndex = 0;
                aEndIndex = 0;
                for (int i = 0;i < iItemHeights.Length; i++)
                {
                    int itemHeight = iItemHeights[i];
                    int nextItemHeight = i < iItemHeights.Length - 1 ? iItemHeights[i+1]:iContentHeight;

                    if (aScroll > itemHeight && aScroll <= nextItemHeight)
                    {
                        aStartIndex = i;
                        
                        for (int y = i; y < iItemHeights.Length;y++)
                        {
                            if ((iItemHeights[y] - itemHeight) > iViewportHeight || y == iItemHeights.Length-1)
                            {
                                aEndIndex = y;
                                break;
                            }
                        }
                        
                        break;
                    }
                }
            }
            else 
            {
                aStartIndex = 0;
                aEndIndex = 0;
            }
        }
        
        private void OnListScroll(IDictionary<string,string> aProperties)
        {
            bool success = true;
            int result;
            
            // A scroll value that does not parse is ignored.
            success &= Int32.TryParse(aProperties["scroll"],out result);
            
            if (!success)
            {
                return;
            }            
            
            int startIndex;
            int endIndex;
            GetViewPortIndex(result, out startIndex, out endIndex);
            
            iContents.ScrollToShow(startIndex,endIndex);
        }
        
        private void OnSizeChanged(IDictionary<string,string> aProperties)
        {
            bool success = true;
            int result;
            
            success &= Int32.TryParse(aProperties["viewportHeight"],out result);
            
            if (!success)
            {
                return;
            }
            
            // The stored viewport height bounds the end index in GetViewPortIndex. Invalidating
            // cancels all pending loads and discards the requested range.
            iViewportHeight = result;            
            iContents.InvalidateList(iItemCount,iItemHeights);
        }
    }

    /// <summary>
    /// Holds a fixed pool of aWindowSize controls that RingWindow maps onto a sliding window of
    /// list indices. Values are loaded asynchronously per range and applied on the watchable
    /// thread.
    /// </summary>
    internal class DynamicListGroupContents<TControl, TValue> : IDisposable
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly IDynamicListControlProvider<TControl, TValue> iProvider;
        private readonly IDynamicListValueProvider<TValue> iValueProvider;
        private readonly Action<int, int, int> iShowItem;
        

        private readonly RingWindow iRingWindow;
        private readonly TControl[] iControls;
        private readonly HashSet<OutstandingRequest> iRequests;
        private bool iDisposed;

        private int[] iItemHeights;
        
        public DynamicListGroupContents(IWatchableThread aWatchableThread, int aWindowSize, int aTotalSize, IDynamicListControlProvider<TControl, TValue> aProvider, IDynamicListValueProvider<TValue> aValueProvider, Action<int, IControl> aAddControl, Action<int,int,int> aShowItem, int[] aItemHeights)
        {
            iControls               = new TControl[aWindowSize];
            iWatchableThread        = aWatchableThread;
            iProvider               = aProvider;
            iValueProvider          = aValueProvider;
            iShowItem               = aShowItem;
            iItemHeights            = aItemHeights;


            iRingWindow = new RingWindow(aWindowSize, aTotalSize);


            iRequests = new HashSet<OutstandingRequest>();

            // All blank controls are created and added once. After that they are only updated with
            // new values, never recreated.
            for (int i = 0; i != aWindowSize; ++i)
            {
                var control     = iProvider.CreateBlankItem(i);
                aAddControl(i,iProvider.GetRootControl(control));
                iControls[i]    = control;
            }
        }

        /// <summary>
        /// Results are ignored after Dispose, and when the request has already been removed by
        /// cancellation or invalidation.
        /// </summary>
        private void UpdateRange(LoadedRange<TValue> aLoadedRange, OutstandingRequest aRequest)
        {
            if (iDisposed)
            {
                return;
            }
            if (!iRequests.Remove(aRequest))
            {
                return;
            }

            var requestedRange = aLoadedRange.Range;
            // Only the part of the result that is still inside the window is applied.
            var validRange = requestedRange.Intersect(iRingWindow.WindowRange);
            if (validRange.Length == 0)
            {
                // No intersection - no need to update
                return;
            }

            if (aLoadedRange.Unavailable)
            {
                // Only the still-visible part is requested again.
                RequestRange(validRange);
                return;
            }

            // Example: requested 10..19 with valid 14..19 skips 4 values and takes 6.
            int values = validRange.Begin - requestedRange.Begin;
            var valuesToLoad = aLoadedRange.Values.Skip(values).Take(validRange.Length);

            int index = validRange.Begin;
            foreach (var item in valuesToLoad)
            {
                int ringIndex = iRingWindow.GetRingIndex(index);
                if(ringIndex < 0 || ringIndex > iControls.Length)
                    System.Diagnostics.Debugger.Break();
                
                if (iDisposed)
                {
                    System.Diagnostics.Debugger.Break();
                }
                
                iProvider.UpdateItem(iControls[ringIndex], index, item);
                // Places the item at its stored top offset.
                iShowItem(index,0,iItemHeights[index]);
                index++;
            }
        }

        private void LoadMissingRangesLocked()
        {
            var window = iRingWindow.WindowRange;
            
            iRequests.RemoveWhere
            (
                request =>
                {
                    // Cancel requests that no longer fall within the window
                    if (!window.Overlaps(request.RequestedRange))
                    {
                        request.CancelSource.Cancel();
                        return true;
                    }
                    return false;
                }
            );
            

            // Requests only the ranges the ring window has not requested yet.
            var ranges = iRingWindow.RequestMissingRanges();
            foreach (var range in ranges)
            {
                RequestRange(range);
            }
        }

        private void RequestRange(IndexRange range)
        {
            // Each request has its own token source so it can be cancelled on its own.
            var source = new CancellationTokenSource();
            var request = new OutstandingRequest
            {
                CancelSource = source,
                RequestedRange = range
            };
            iRequests.Add(request);

            var task = iValueProvider.LoadRange(range, source.Token);
            // The continuation is skipped once the token is cancelled. The result is applied on
            // the watchable thread, where UpdateRange also rejects requests that were removed in
            // the meantime.
            task.ContinueWith(t => iWatchableThread.Schedule(() => UpdateRange(t.Result, request))
                , source.Token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public void InvalidateList(int aNewLength, int[] aItemHeights)
        {
            // The requested range is discarded after resizing, so the next scroll asks for every
            // range again. All outstanding requests are cancelled below.
            iRingWindow.SetSize(aNewLength);
            iRingWindow.DiscardRequestedRange();

            // Cancel outstanding requests whose ranges are no longer valid
            iRequests.RemoveWhere
            (
                request =>
                {
                    request.CancelSource.Cancel();
                    return true;
                }
            );
            
            iItemHeights = aItemHeights;
        }

        public void Scroll(int aDistance)
        {
            iRingWindow.Scroll(aDistance);
            LoadMissingRangesLocked();
        }
        
        public bool TryGetControl(int aIndex, out TControl aControl)
        {
            int ringIndex = iRingWindow.GetRingIndex(aIndex);
            if (ringIndex == -1)
            {
                aControl = default(TControl);
                return false;
            }
            aControl = iControls[ringIndex];
            return true;
        }
        
        /// <summary>
        /// Scroll to the center of the items between <paramref name="aStart"/> and <paramref name="aEnd"/>
        /// </summary>
        /// <param name='aStart'>
        /// A start.
        /// </param>
        /// <param name='aEnd'>
        /// A end.
        /// </param>
        public void ScrollToShow(int aStart, int aEnd){
            // Example: start 10 and end 20 give center 15. A window of 0..50 has center 25, so the
            // window scrolls by -10.
            int centerItem = (aStart+aEnd)/2;
            int centerWindow = (iRingWindow.WindowRange.Begin+iRingWindow.WindowRange.End)/2;
            Scroll(centerItem - centerWindow);
        }

        public void Dispose()
        {
            // Destroys every pooled control. iDisposed then makes late load results return early.
            foreach (var control in iControls)
            {
                iProvider.DestroyItem(control);
            }
            iDisposed = true;
        }

        private class OutstandingRequest
        {
            public CancellationTokenSource CancelSource { get; set; }
            public IndexRange RequestedRange { get; set; }
        }
    }
}

/*
 * Shows a long list by rendering only a window of items in the page. JDynamicListOptions provides
 * the defaults, which the constructor writes as data- attributes on a div. It also binds a
 * 'listscroll' handler that posts back the visible start and end and the scroll velocity.
 * OnListScroll parses these and passes them to DynamicListContents, which fills a ring of cached
 * controls. It writes them back through two callbacks, "setItem" for a ring slot and "showItem"
 * for an index. ContentsChanged tells the page and the contents about a new item count, then
 * refreshes the scroller.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JDynamicListOptions
    {
        public JDynamicListOptions()
        {
            LookAhead = 4;
            ScrollThrottle = 50; // ms
            RenderTimer = 100; //ms;
            RenderBatchSize = 4;
            ItemHeight = 0; // trigger init of listHeight to ~ this.height();
            ItemWidth = 0;
            BottomMargin = 0;
            ItemCount = 0;
            ListItemCssClass = string.Empty; // must not be null
            CachedElements = 50;
            RefreshOnResize = true;
            AutoFit = false;
            TouchScroller = "iscroll";
            PointerScroller = "native";
            ContentOffset = 0;
        }
        public int LookAhead { get; set; }
        public int ScrollThrottle { get; set; }
        public int RenderTimer { get; set; }
        public int RenderBatchSize { get; set; }
        public int ItemHeight { get; set; }
        public int ItemWidth { get; set; }
        public int BottomMargin { get; set; }
        public string Height { get; set; }
        public int ItemCount { get; set; }
        public string ListItemCssClass { get; set; }
        public int CachedElements { get; set; }
        public bool RefreshOnResize { get; set; }
        public bool AutoFit { get; set; }
        public string TouchScroller { get; set; }
        public int ContentOffset { get; set; }
        public string PointerScroller { get; set; }
        public int ViewportWidthOffset { get; set; }
        public int ViewportHeightOffset { get; set; }
    }

    /// <summary>
    /// Carries the index, value and control of a clicked list item. Nothing in this code raises it.
    /// </summary>
    public class DynamicListClickEventArgs<TControl, TValue> : EventArgs
    {
        public DynamicListClickEventArgs()
        {
        }

        public int Index { get; set; }
        public TValue Value { get; set; }
        public TControl Control { get; set; }
    }

    /// <summary>
    /// Holds a scrolling flag. Nothing in this code raises it.
    /// </summary>
    public class EventArgsScrollState : EventArgs
    {
        public EventArgsScrollState()
        {
        }

        public Boolean Scrolling { get; set; }
    }

    public class JDynamicList<TControl, TValue> : JContainerControl
    {
        private int iScrollPosition;
        private readonly DynamicListContents<TControl, TValue> iContents;
        #region RevisedScroller
        /// <summary>
        /// The scroller passed in at construction. ContentsChanged refreshes it and the Scroller
        /// property exposes it.
        /// </summary>
        private IScroller iScroller;
        #endregion RevisedScroller
        internal JDynamicList(IModuleControl aModuleControl, IWatchableThread aWatchableThread,
            IDynamicListControlProvider<TControl, TValue> aControlProvider,
            IDynamicListValueProvider<TValue> aValueProvider,
            IScroller aScroller, JDynamicListOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, 
            "div",
            new[] { 
                    "ohj", "ohjdynamiclist",
                    "height", aOptions.Height,
                    "itemheight", (aOptions.ItemHeight == 0)?aControlProvider.Height.ToString():aOptions.ItemHeight.ToString(), 
                    "itemcount", aOptions.ItemCount.ToString(), 
                    "rendertimer", aOptions.RenderTimer.ToString(), 
                    "itemwidth", aOptions.ItemWidth.ToString(), 
                    "scrollthrottle", aOptions.ScrollThrottle.ToString(), 
                    "listitemcssclass", aOptions.ListItemCssClass, 
                    "bottommargin", aOptions.BottomMargin.ToString(), 
                    "domslots", aOptions.CachedElements.ToString(),
                    "refreshonresize", aOptions.RefreshOnResize.ToString().ToLower(),
                    "autofit", aOptions.AutoFit.ToString().ToLower(),
                    "pointerscroller", aOptions.PointerScroller.ToString().ToLower(),
                    "touchscroller", aOptions.TouchScroller.ToString().ToLower(),
                    "contentoffset", aOptions.ContentOffset.ToString(),
                    "preservescrollposition", "false",
                    "scrollerid", ((IControl)aScroller).Id
            }))
        {
            iScrollPosition = 0;
            iScroller = aScroller;
            ControlRegisterEventHandler("listscroll", OnListScroll);
            // The page handler also posts 'width', which OnListScroll does not read.
            ControlEval(string.Format("{0}.on('listscroll',function(e, obj) {{xappforms.tx('{1}', 'listscroll',[['start', obj.start],['end', obj.end],['velocity',obj.velocity],['width',{0}.outerWidth()]]);}});", iSelector, Id));

            aScroller.Refresh();

            Init();

            // The contents keep CachedElements controls in a ring for ItemCount items. The same
            // number is sent as "domslots", so the page and the ring have the same number of
            // slots.
            iContents = new DynamicListContents<TControl, TValue>(
                aWatchableThread,
                aOptions.CachedElements,
                aOptions.ItemCount,
                aControlProvider,
                aValueProvider,
                (ringIndex, control) =>
                {
                    // Places a control in the page slot at ringIndex, finding the control by its
                    // jQuery selector.
                    DoOhjAction("setItem", ringIndex, control.Id.JquerySelector());
                },
                (index) => 
                { 
                    // Asks the page to show the item at this list index.
                    DoOhjAction("showItem", index); 
                });
        }

        public void ContentsChanged(uint aCount)
        {
            // This acts only when Init() returns false, which it does once the constructor has
            // initialised the list; a hidden list takes the new count too.
            if (!Init())
            {
            // The page is refreshed before the contents are invalidated, and the scroller is
            // refreshed last, after both have the new count.
            DoOhjAction("refresh", aCount, iScrollPosition);
                // The uint count is cast to int. A count above int.MaxValue wraps to a negative
                // number in an unchecked context.
                iContents.InvalidateList((int)aCount);
                if (iScroller != null)
                {
                    iScroller.Refresh();
                }
            }
        }

        public bool TryGetControl(int aIndex, out TControl aControl)
        {
            return iContents.TryGetControl(aIndex, out aControl);
        }

        public void ScrollToIndex(int aIndex)
        {
            DoOhjAction("scrollToIndex", aIndex);
        }

        public override void Dispose()
        {
            // The contents are disposed before the base control.
            iContents.Dispose();
            base.Dispose();
        }

        #region RevisedScroller
        public IScroller Scroller
        {
            get
            {
                return iScroller;
            }
        }
        #endregion RevisedScroller
        private void OnListScroll(IDictionary<string, string> aProperties)
        {
            // All three values are parsed even after one fails, and any failure drops the whole
            // event. For example, a velocity of "1.5" fails int.TryParse, so that scroll is
            // ignored.
            var success = true;
            int start;
            success &= int.TryParse(aProperties["start"], out start);
            int end;
            success &= int.TryParse(aProperties["end"], out end);
            int velocity;
            success &= int.TryParse(aProperties["velocity"], out velocity);
            
            if (!success)
            {
                return;
            }
            iContents.ScrollToShow(start, end, velocity);
        }
    }
}

/*
 * Wraps a client-side virtual list widget so the server supplies one control per list index on
 * request. The constructor writes every option as a data attribute on a div and forwards the
 * widget's scrollend position to OnScrollEnd. ContentsChanged drives the cycle: its first call
 * runs Init, and later calls ask the widget to refresh with a new count. The widget's getdata
 * callback posts a start index, end index, direction and width. OnGetData stores these and raises
 * GetData, whose handlers answer by calling Set per index. Set keeps each control so ClearControls
 * and Dispose can dispose it.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JDataListOptions
    {
        public JDataListOptions()
        {
            this.LookAhead = 4;
            this.ScrollThrottle = 500;
            this.RenderTimer = 100;
            this.RenderBatchSize = 4;
            // With ItemWidth left at 0, OnGetData skips the division that sets ItemsPerIndex, so
            // ItemsPerIndex stays at its last value (0 at first).
            this.ItemHeight = 0;
            this.ItemWidth = 0;
            this.BottomMargin = 0;
            // Height is a string passed unchanged into the height attribute, so CSS units such as
            // the "100%" default survive.
            this.Height = "100%";
            this.ItemCount = 0;
            this.ListItemCssClass = string.Empty;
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
    }

    public class JDataList : Control, IBasicControl, IVirtualContainer
    {
        #region Private members
        private UInt32 iDataStartIndex;
        private UInt32 iDataEndIndex;
        private Int32 iWidth;
        private Int32 iItemsPerIndex;
        private Int32 iScrollPosition;        
        private EventHandler<EventArgs> iGetData;
        private Boolean iInitialized;
        private JDataListOptions iOptions;
        private List<IControl> iControls;
        private Boolean iForward;
        #endregion

        /// <summary>
        /// Numeric options become decimal strings; Height and ListItemCssClass go in as given, so
        /// the client widget reads every option from these attributes.
        /// </summary>
        internal JDataList(IModuleControl aModuleControl, JDataListOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, "div",
            "ohj", "ohjdatalist", 
            "height", aOptions.Height, 
            "itemheight", aOptions.ItemHeight.ToString(),
            "itemcount", aOptions.ItemCount.ToString(),
            "rendertimer", aOptions.RenderTimer.ToString(),
            "renderbatchsize", aOptions.RenderBatchSize.ToString(),
            "itemwidth", aOptions.ItemWidth.ToString(),
            "scrollthrottle", aOptions.ScrollThrottle.ToString(),
            "lookahead", aOptions.LookAhead.ToString(),
            "listitemcssclass", aOptions.ListItemCssClass,
            "bottommargin", aOptions.BottomMargin.ToString()))
        {
            iOptions = aOptions;
            iScrollPosition = 0;
            // These names must match the event names posted through xappforms.tx: "getdata" from
            // the script in Init and "scrollend" from the binding below.
            ControlRegisterEventHandler("getdata", OnGetData);
            ControlRegisterEventHandler("scrollend", OnScrollEnd);
            // The listener posts both x and y, but OnScrollEnd reads only y; doubled braces are
            // literal braces for string.Format.
            ControlEval(string.Format("{0}.on('scrollend',function(e, x,y) {{ xappforms.tx('{1}', 'scrollend',[['x', x],['y', y]]); }});", iSelector, this.Id));
            iControls = new List<IControl>();
        }

        public void Init()
        {            
            // The setTimeout of 0 runs the post after the widget's current call returns; indices
            // and forward are sent as strings, and width is the element's outer width.
            string init = "{0}.ohjdatalist({{extend:ohjui.ohjxappdatalist, getdata:function(startIndex, endIndex, forward) {{ setTimeout(function() {{ xappforms.tx('{1}', 'getdata', [['startindex',startIndex.toString()],['endindex',endIndex.toString()],['forward',forward.toString()],['width',{0}.outerWidth()]]); }},0); }}}});";
            ControlEval(string.Format(init, iSelector, this.Id));
            // This flag makes ContentsChanged run Init once and use refresh on every later call.
            iInitialized = true;
        }
        public void ContentsChanged(UInt32 aCount) 
        {            
            // Controls handed in by earlier Set calls are disposed before the list is rebuilt or
            // refreshed, so none outlive a content change.
            ClearControls();
            if (!iInitialized)
            {
                Init();
            }
            else
            {
                // The count is formatted in decimal, e.g. 25 gives ".data('ohj').refresh(25)".
                string render = "{0}.data('ohj').refresh({1})";
                ControlEval(string.Format(render, iSelector, aCount));
            }
            
        }

        public void Bind(IVirtualHandler aVirtualHandler) {}

        public override void Dispose()
        {
            ClearControls();
            base.Dispose();
        }

        /// <summary>
        /// The list is emptied after disposing, so a second call (ContentsChanged then Dispose)
        /// does not dispose the same control twice.
        /// </summary>
        private void ClearControls()
        {
            foreach (IControl e in iControls)
            {
                e.Dispose();
            }
            iControls.Clear();
        }

        #region Event handlers
        private void OnGetData(IDictionary<string, string> aProperties)
        {
            // A missing key makes the indexer throw; a value that fails to parse leaves the field
            // at 0.
            UInt32.TryParse(aProperties["startindex"], out iDataStartIndex);
            UInt32.TryParse(aProperties["endindex"], out iDataEndIndex);
            Int32.TryParse(aProperties["width"], out iWidth);
            // Matches the lowercase "true" that JavaScript's toString gives for a boolean.
            iForward = (aProperties["forward"].ToString() == "true");
            if (iOptions.ItemWidth > 0) {
                // Integer division: width 950 with ItemWidth 300 gives 3 items per index.
                iItemsPerIndex = iWidth/iOptions.ItemWidth;
            }
            
            if (iGetData != null)
            {
                // Handlers read DataStartIndex, DataEndIndex, Forward and ItemsPerIndex during
                // this call and answer through Set.
                iGetData(this, new EventArgs());
            }
        }

        private void OnScrollEnd(IDictionary<string, string> aProperties)
        {            
            if(!String.IsNullOrEmpty(aProperties["y"])) 
            {
                // An empty y keeps the old position; a non-numeric y sets it to 0.
                Int32.TryParse(aProperties["y"], out iScrollPosition);
            }            
        }
        #endregion

        #region Public accessors

        public UInt32 DataStartIndex
        {
            get
            {
                return iDataStartIndex;
            }
        }

        public Int32 ItemsPerIndex
        {
            get
            {
                return iItemsPerIndex;
            }
        }

        public UInt32 DataEndIndex
        {
            get
            {
                return iDataEndIndex;
            }
        }

        public Boolean Forward {
            get {
                return iForward;
            }
        }       

        public Int32 ScrollPosition
        {
            get
            {
                return iScrollPosition;
            }
            set
            {
                // The setter only sends the position to the widget. The getter keeps returning the
                // y from the last scrollend message until the client reports again.
                ControlEval(string.Format("{0}.data('ohj').setScrollPosition({1});", iSelector, value));
            }
        }
        #endregion

        public void Set(UInt32 aIndex, IControl aControl)
        {
            // The control is kept for disposal, and the widget receives its Id for slot aIndex.
            iControls.Add(aControl);            
            ControlEval(string.Format("{0}.data('ohj').setXappData({1}, '{2}');", iSelector, aIndex, aControl.Id));
        }

        public event EventHandler<EventArgs> GetData
        {
            add
            {                
                // No client binding is added here, because getdata is registered in the
                // constructor and wired into the widget by Init.
                iGetData += value;
            }

            remove
            {
                iGetData -= value;
            }
        }

        #region IBasicControl members
        uint IBasicControl.FadeIn
        {
            get
            {
                return this.FadeIn;
            }
            set
            {
                this.FadeIn = value;
            }
        }

        uint IBasicControl.FadeOut
        {
            get
            {
                return this.FadeOut;
            }
            set
            {
                this.FadeOut = value;
            }
        }

        bool IBasicControl.Visible
        {
            get
            {
                return this.Visible;
            }
            set
            {
                this.Visible = value;
            }
        }

        bool IBasicControl.Disabled
        {
            get
            {
                return this.Disabled;
            }
            set
            {
                this.Disabled = value;
            }
        }

        void IBasicControl.AddClass(params string[] aClasses)
        {
            base.AddClass(aClasses);
        }

        void IBasicControl.RemoveClass(params string[] aClasses)
        {
            base.RemoveClass(aClasses);
        }

        string IControl.Id
        {
            get { return base.Id; }
        }
        #endregion
    }
}

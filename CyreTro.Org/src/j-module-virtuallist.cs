/*
 * Server side of a virtualized list that asks for its items in ranges. The client widget is
 * created by the first ContentsChanged call from the stored options and the item count, and later
 * calls only update the count. When the widget needs a range it posts "getdata", which becomes a
 * Get call on the bound IVirtualHandler. That handler is expected to answer through Set, which
 * records each control for later disposal and links it to an index in the widget. Clicks on list
 * items post the item's text, which is kept in Value.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JVirtualListOptions
    {
        public JVirtualListOptions()
        {
            this.HorizontalScroll = false;
            // Defaults: vertical scrolling, MaxDataCache 1000, MaxDomCache 50 and a scroll delay
            // of 200; a null Width or Height is formatted as an empty string in the widget
            // options.
            this.MaxDataCache = 1000;
            this.MaxDomCache = 50;
            this.Width = null;
            this.Height = null;
            this.ScrollDelay = 200;
        }

        public Boolean HorizontalScroll { get; set; }

        public int MaxDataCache { get; set; }

        public int MaxDomCache { get; set; }

        public string Width { get; set; }

        public string Height { get; set; }

        public int ScrollDelay { get; set; }

    }

    public class JVirtualList : Control, IVirtualContainer
    {
        private uint iDataStartIndex;
        private uint iDataEndIndex;
        private EventHandler<EventArgs> iGetData;
        private EventHandler<EventArgs> iVclick;
        private IVirtualHandler iHandler;
        private string iValue;
        private bool iInitialized;
        private JVirtualListOptions iOptions;
        private List<IControl> iControls;

        internal JVirtualList(IModuleControl aModuleControl, JVirtualListOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, "div", "ohj", "ohjvirtuallist"))
        {
            this.iOptions = aOptions;
            ControlRegisterEventHandler("vclick", OnVclick);
            ControlRegisterEventHandler("getdata", OnGetData);
            // Holds every control passed to Set until Clear disposes it.
            iControls = new List<IControl>();
        }

        public void Bind(IVirtualHandler aVirtualHandler)
        {
            // Must be bound before the first "getdata" message, which OnGetData passes straight to
            // this handler.
            iHandler = aVirtualHandler;
        }

        private void OnVclick(IDictionary<string, string> aProperties)
        {
            this.iValue = aProperties["value"];
            // iValue is updated even when the event is not raised, so Value still reports the last
            // clicked text while the list is disabled or hidden.
            if (iVclick != null && !this.Disabled && this.Visible)
            {
                iVclick(this, new EventArgs());
            }
        }

        public void Clear()
        {
            // Disposes and forgets the controls supplied through Set; nothing is sent to the
            // client widget here.
            foreach (IControl control in iControls)
            {
                control.Dispose();
            }
            this.iControls.Clear();
        }

        public void ContentsChanged(uint aCount)
        {
            string type = string.Empty;

            // The first call creates the widget with every option and the count wrapped in an
            // array, and its ongetdata callback posts the range as strings. Later calls use a
            // two-placeholder template, so the extra format arguments are ignored.
            if (!this.iInitialized)
            {
                this.iInitialized = true;
                type = "{0}.ohjvirtuallist({{horizontalscroll:{2},maxdatacache:{3},maxdomcache:{4},width:'{5}',height:'{6}',scrolldelay:{7},itemcount:[{1}],extend:ohjui.ohjxappvirtuallist, ongetdata:function(event,startIndex, endIndex) {{ xappforms.tx('{8}', 'getdata', [['startindex',startIndex.toString()],['endindex',endIndex.toString()]]); }} }});";
            }
            else
            {
                type = "{0}.data('ohj').setItemCount([{1}])";
            }

            this.ControlEval(string.Format(type, iSelector, aCount, iOptions.HorizontalScroll.ToString().ToLower(), iOptions.MaxDataCache, iOptions.MaxDomCache, iOptions.Width, iOptions.Height, iOptions.ScrollDelay, Id));

        }

        private void OnGetData(IDictionary<string, string> aProperties)
        {
            // TryParse always writes its out argument, so an unparsable index becomes 0.
            uint.TryParse(aProperties["startindex"], out iDataStartIndex);
            uint.TryParse(aProperties["endindex"], out iDataEndIndex);

            // The count passed on is the difference of the two indexes: for example, start 10 and
            // end 30 request Get(10, 20).
            iHandler.Get(iDataStartIndex, iDataEndIndex - iDataStartIndex);


            if (iGetData != null)
            {
                iGetData(this, new EventArgs());
            }
        }

        public uint DataStartIndex
        {
            get { return iDataStartIndex; }
        }

        public uint DataEndIndex
        {
            get { return iDataEndIndex; }
        }

        public void Set(uint aIndex, IControl aControl)
        {
            // The control is recorded before it is linked to the index, so that Clear can dispose
            // it later.
            this.iControls.Add(aControl);
            ControlEval(string.Format("{0}.data('ohj').setXappData({1}, '{2}');", iSelector, aIndex, aControl.Id));
        }

        public event EventHandler<EventArgs> Vclick
        {
            add
            {
                if (iVclick == null)
                {
                    // The posted value is the clicked item's text content, which Value later
                    // returns.
                    ControlEval(string.Format("{0}.on('vclick','.ohjvirtuallist-listitem',function(e) {{ xappforms.tx('{1}', 'vclick', [['value',$(e.currentTarget).text()]]) }});", iSelector, Id));
                }
                iVclick += value;
            }
            remove
            {
                iVclick -= value;
                if (iVclick == null)
                {
                    ControlEval(string.Format("{0}.off('vclick');", iSelector));
                }
            }
        }

        public event EventHandler<EventArgs> GetData
        {
            // No client script is bound here, because "getdata" is already wired by the
            // ContentsChanged call that creates the widget.
            add { iGetData += value; }
            remove { iGetData -= value; }
        }

        public string Value
        {
            get { return iValue; }
        }
    }
}

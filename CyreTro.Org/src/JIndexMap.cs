/*
 * An index strip, such as an alphabet bar beside a list, drawn by a client widget from data-
 * attributes built from JIndexMapOptions. When the user picks an entry, the widget raises
 * 'ohjindexchange' with the chosen index. Once IndexChange has a subscriber, a page handler posts
 * this back. OnIndexChange stores the index before raising the event, so handlers can read Index.
 * Refresh asks the widget to lay itself out again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JIndexMapOptions
    {
        public JIndexMapOptions()
        {
            // Each character in this string is presumably one entry in the strip. The page widget
            // decides how it is used.
            Elements = "#ABCDEFGHIJKLMNOPQRSTUVWXYZ+";
            // The default is an empty list, which is rendered as "[]".
            Index = new List<uint>();
            Vertical = true;
            Position = "right";
            FontSizeFiddle = 0.8;
            MaxFontSize = 30;
            MinFontSize = 10;
        }
        public string Elements { get; set; }
        public List<uint> Index { get; set; }
        public bool Vertical { get; set; }
        public string Position { get; set; }
        public double FontSizeFiddle { get; set; }
        public int MaxFontSize { get; set; }
        public int MinFontSize { get; set; }
    }
    public class JIndexMap : JControl
    {
        private EventHandler<EventArgs> iIndexChange;

        private int iIndex;

        internal JIndexMap(IModuleControl aModuleControl, JIndexMapOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, "div", new[] { "ohj", "ohjindexmap",
                                                                           "elements", aOptions.Elements,
                                                                           "Vertical", aOptions.Vertical.ToString().ToLower(),
                                                                           "position", aOptions.Position,
                                                                           "index", "[" + string.Join(", ", aOptions.Index) + "]", 
                                                                           "fontsizefiddle", aOptions.FontSizeFiddle.ToString(),
                                                                           "maxfontsize", aOptions.MaxFontSize.ToString(),
                                                                           "minfontsize", aOptions.MinFontSize.ToString()
            }))
        {
            ControlRegisterEventHandler("ohjindexchange", OnIndexChange);
        }

        #region EventingHooks
        private void OnIndexChange(IDictionary<string, string> aProperties)
        {
            int index;
            // An empty or unparsable index keeps the previous value, but IndexChange is still
            // raised.
            if (!string.IsNullOrEmpty(aProperties["index"]) && int.TryParse(aProperties["index"], out index))
                iIndex = index;

            if (iIndexChange != null)
            {
                iIndexChange(this, new EventArgs());
            }
        }

        public void Refresh()
        {
            // This calls refresh on the widget object stored under data('ohj'), so it needs the
            // widget to be initialised on the element.
            ControlEval(string.Format("{0}.data('ohj').refresh();", iSelector));
        }

        public event EventHandler<EventArgs> IndexChange
        {
            add
            {
                if (iIndexChange == null)
                {
                    // The widget passes the index as the second handler argument, and it is posted
                    // as the "index" property that OnIndexChange reads.
                    ControlEval(string.Format("{0}.on('ohjindexchange',function(event,index) {{ xappforms.tx('{1}', 'ohjindexchange',[['index',index]]); }});", iSelector, Id));
                }
                iIndexChange += value;
            }
            remove
            {
                iIndexChange -= value;
                if (iIndexChange == null)
                {
                    ControlEval(string.Format("{0}.off('ohjindexchange');", iSelector));
                }
            }
        }

        /// <summary>
        /// Index is 0 until the first change message arrives, and only the page widget changes it.
        /// </summary>
        public int Index
        {
            get
            {
                return iIndex;
            }
        }
        #endregion
    }
}

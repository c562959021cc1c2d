/*
 * A container whose children are laid out in pages by a client widget. All its settings are passed
 * once, as data- attributes, from JPagedListOptions. The server side has no events and no state.
 * Refresh only asks the widget to lay itself out again.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JPagedListOptions
    {
        public JPagedListOptions()
        {
            ItemHeight = 300;
            ItemWidth = 300;
            Margin = 20;
            // Empty selectors are passed as empty attributes, and the widget decides what that
            // means.
            PrevBtnSelector = String.Empty;
            NextBtnSelector = String.Empty;
            IndicatorSelector = String.Empty;
            MinColumns = 3;
            Center = true;
            TouchSwipeable = true;
            WidthPadding = 110;
        }

        public int ItemHeight { get; set; }
        public int ItemWidth { get; set; }
        public int Margin { get; set; }
        public string PrevBtnSelector { get; set; }
        public string NextBtnSelector { get; set; }
        public string IndicatorSelector { get; set; }
        public int MinColumns { get; set; }
        public bool Center { get; set; }
        public bool TouchSwipeable { get; set; }
        public int WidthPadding { get; set; }
    }


    public class JPagedList : JContainerControl
    {
        /// <summary>
        /// All numbers are formatted with ToString() and booleans in lower case ("true" or
        /// "false"), so the page reads them as text.
        /// </summary>
        internal JPagedList(IModuleControl aModuleControl, JPagedListOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, "div", 
            new [] { 
                     "ohj", "ohjpagedlist",
                     "itemwidth", aOptions.ItemWidth.ToString(),
                     "itemheight", aOptions.ItemHeight.ToString(),
                     "margin", aOptions.Margin.ToString(),
                     "prevbtnselector", aOptions.PrevBtnSelector,
                     "nextbtnselector", aOptions.NextBtnSelector,
                     "indicatorselector", aOptions.IndicatorSelector,
                     "mincolumns", aOptions.MinColumns.ToString(),
                     "center", aOptions.Center.ToString().ToLower(),
                     "touchswipeable", aOptions.TouchSwipeable.ToString().ToLower(),
                     "widthpadding", aOptions.WidthPadding.ToString()  } ))
        {
        }

        public void Refresh()
        {
            // This calls refresh on the widget object stored under data('ohj'), so the widget must
            // already be set up on the element.
            ControlEval(string.Format("{0}.data('ohj').refresh();", iSelector));
        }
    }
}

/*
 * Renders a dropdown as an HTML fragment whose data attributes and label come from
 * JDropdownOptions, and keeps its selection on the server as an index and a text. The server
 * handlers for "change" and "open" are registered in the constructor, but the client binding is
 * added only when the first subscriber joins and removed when the last one leaves. The Items
 * setter sends the list to the plugin as JSON with index values, and the selection properties are
 * kept current by change events from the client and by their own setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    /// <summary>
    /// The defaults set in the constructor apply to any property the caller leaves unset.
    /// </summary>
    public class JDropdownOptions
    {
        public JDropdownOptions()
        {
            this.LabelText = "Select...";
            this.SetLabelTextOnSelected = true;
            this.FullScreen = false;
            this.Direction = "down";
            this.CaretCssClass = string.Empty;
            // Written into data-maxitems in the dropdown's HTML.
            this.MaxItems = 6;
            this.UseNativeScrollerOnDesktop = false;
        }

        public string LabelText 
        { 
            get; 
            set; 
        }

        public bool SetLabelTextOnSelected
        { 
            get; 
            set; 
        }

        public bool FullScreen 
        { 
            get; 
            set; 
        }

        public string Direction 
        { 
            get; 
            set; 
        }

        public string CaretCssClass
        { 
            get; 
            set; 
        }

        public uint MaxItems 
        { 
            get; 
            set; 
        }

        public bool UseNativeScrollerOnDesktop 
        { 
            get; 
            set; 
        }
    }

    public class JDropdown : JControl
    {
        private string iSelectedText = string.Empty;
        private int iSelectedValue = -1;
        private EventHandler<EventArgs> iChanged = null;
        private EventHandler<EventArgs> iOpen = null;
        private List<string> iItems;

        /// <summary>
        /// Placeholders {0} to {7} follow the argument order below; the booleans are lowercased so
        /// the attributes read "true" or "false", and the element id comes from aModuleControl.Id.
        /// </summary>
        internal JDropdown(IModuleControl aModuleControl, JDropdownOptions aOptions)
            : base(ControlArgs.HtmlFragment(
                aModuleControl,                
                "<div id='{0}' data-ohj='ohjdropdown' data-setlabelonselected='{1}' data-fullscreen='{2}' data-direction='{3}' data-maxitems='{4}'  data-usenativescrollerondesktop='{5}'>" +
                    "<a>"+
                        "<div class='ohjdropdown-label' >{6}</div>" +
                        "<span class='ohjdropdown-caret {7}'></span>" +
                    "</a>" +
                "</div>",
                aModuleControl.Id,
                aOptions.SetLabelTextOnSelected.ToString().ToLower(),
                aOptions.FullScreen.ToString().ToLower(),                
                aOptions.Direction,
                aOptions.MaxItems,
                aOptions.UseNativeScrollerOnDesktop.ToString().ToLower(),
                aOptions.LabelText,
                aOptions.CaretCssClass
                ))
        {
            ControlRegisterEventHandler("change", OnChanged);
			    ControlRegisterEventHandler("open", OnOpen);
        }

        public void SetLabel(String aLabel)
        {
            // EncodeJsonString turns the label into a quoted JavaScript string literal, so it goes
            // into setLabel as a string argument.
            ControlEval(string.Format("{0}.data('ohj').setLabel({1});", iSelector, aLabel.EncodeJsonString()));
        }
        
        #region Members

        #region Event handlers

        /// <summary>
        /// An empty value or name keeps the previous selection part. A value that int.TryParse
        /// cannot read sets iSelectedValue to 0, because the out parameter gets 0 on failure; "2"
        /// gives 2, "x" gives 0.
        /// </summary>
        private void OnChanged(IDictionary<string, string> aProperties)
        {
            if (!String.IsNullOrEmpty(aProperties["value"]))
            {
                int.TryParse(aProperties["value"], out iSelectedValue);
            }

            if (!String.IsNullOrEmpty(aProperties["name"]))
            {
                iSelectedText = aProperties["name"];
            }

            if (iChanged != null)
            {
                iChanged(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> Changed
        {
            add
            {
                // Only the first subscriber binds the client handler, which sends the value and
                // name keys that OnChanged reads.
                if (this.iChanged == null)
                {
                    ControlEval(string.Format("{0}.on('change',function(event,item,value,name) {{ xappforms.tx('{1}', 'change',[['value',value],['name',name]]); }});", iSelector, Id));
                }

                this.iChanged += value;
            }
            remove
            {
                this.iChanged -= value;

                // After the last handler is removed, every 'change' handler on the element is
                // unbound with .off('change').
                if (this.iChanged == null)
                {
                    ControlEval(string.Format("{0}.off('change');", iSelector));
                }
            }
        }

        private void OnOpen(IDictionary<string, string> aProperties)
        {
            if (iOpen != null)
            {
                iOpen(this, new EventArgs());
            }
        }

		/// <summary>
		/// Follows the same first-subscriber binding and last-unsubscriber unbinding as Changed,
		/// for the 'open' event.
		/// </summary>
		public event EventHandler<EventArgs> Open
        {
            add
            {
                if (this.iOpen == null)
                {
                    ControlEval(string.Format("{0}.on('open',function(event) {{ xappforms.tx('{1}', 'open',[]); }});", iSelector, Id));
                }

                this.iOpen += value;
            }
            remove
            {
                this.iOpen -= value;

                if (this.iOpen == null)
                {
                    ControlEval(string.Format("{0}.off('open');", iSelector));
                }
            }
        }

        #endregion

        /// <summary>
        /// The setter stores the list and sends it to the plugin, each item becoming an object with
        /// its index as value. ["A","B"] becomes [{"value":0,"name":"A"},{"value":1,"name":"B"}].
        /// That JSON is then encoded again as a string, so setItems receives a string.
        /// </summary>
        public List<string> Items
        {
            set
            {
                iItems = value;
                var counter = 0;
                var array = new JsonArray(value.Select(item =>{var obj = new JsonObject(); obj.Add("value", (long)counter++); obj.Add("name", item); return obj;}));
                var json = array.Serialise();
                ControlEval(string.Format("{0}.data('ohj').setItems({1});", iSelector, json.EncodeJsonString()));
            }
            get{
                return iItems;
            }
        }

        #region Properties

        /// <summary>
        /// The setter indexes iItems, so Items must be set first, and an index outside the list
        /// throws before anything is sent to the client.
        /// </summary>
        public Int32 SelectedValue
        {
            get{
                return iSelectedValue;
            }
            set
            {
                iSelectedValue = value;
                iSelectedText = iItems[iSelectedValue];
                ControlEval(string.Format("{0}.data('ohj').setValue('{1}',true);", iSelector, iSelectedValue));
            }
        }
        /// <summary>
        /// The setter selects the first item equal to the value; with no match, neither the
        /// selection nor the client changes.
        /// </summary>
        public String SelectedText
        {
            get{
                return iSelectedText;
            }
            set{
                for(int i = 0;i< iItems.Count;i++)
                {
                    var item = iItems[i];
                    if(item.Equals(value))
                    {
                        iSelectedText = value;
                        iSelectedValue = i;
                        ControlEval(string.Format("{0}.data('ohj').setValue('{1}',true);", iSelector, iSelectedValue));
                        break;
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}

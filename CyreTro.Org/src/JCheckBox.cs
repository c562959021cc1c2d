/*
 * Renders a checkbox as a div whose data- attributes set up a client-side widget, and keeps a
 * server-side copy of its toggled state. JCheckBoxOptions supplies the defaults: untoggled, with
 * two CSS class names. Setting Toggled updates the copy and sends a setToggle action to the page.
 * A change in the page posts the new state back, and OnChange stores it before raising Change.
 * Changes to Disabled are sent as enable and disable actions.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JCheckBoxOptions
    {
        public JCheckBoxOptions()
        {
            Toggled = false;
            CheckedCssClass = "ohjcheckbox-checked";
            UnCheckedCssClass = "ohjcheckbox-unchecked";
        }

        public bool Toggled { get; set; }
        public string CheckedCssClass { get; set; } 
        public string UnCheckedCssClass { get; set; }
        public string Text { get; set; }
        public string TabIndex { get; set; }
    }

    public class JCheckBox : JControl
    {
        private EventHandler<EventArgs> iChange;
        private bool iToggle;

        /// <summary>
        /// Placeholders {0} to {5} take the id, the state in lower case ("true" or "false"), the
        /// two class names, the tab index and the inner text. A null TabIndex or Text is formatted
        /// as an empty string.
        /// </summary>
        internal JCheckBox(IModuleControl aModuleControl, JCheckBoxOptions aOptions)
            : base(ControlArgs.HtmlFragment(aModuleControl,
            "<div id='{0}' data-ohj='ohjcheckbox' data-toggled='{1}' data-checkedcssclass='{2}' data-uncheckedcssclass='{3}' data-tabindex='{4}'>{5}</div>",
            aModuleControl.Id, aOptions.Toggled.ToString().ToLower(), aOptions.CheckedCssClass.ToString(), aOptions.UnCheckedCssClass.ToString(), aOptions.TabIndex, aOptions.Text))
        {
            // The cache starts from the options, so Toggled is correct before any change event
            // arrives.
            iToggle = aOptions.Toggled;
            ControlRegisterEventHandler("change", OnChange);
        }

        public bool Toggled
        {
            get
            {
                return iToggle;
            }

            set
            {
                // Setting Toggled updates the cache before sending the action. It does not raise
                // Change; only page events do.
                iToggle = value;
                DoAction("setToggle", value.ToString().ToLower());
            }
        }

        #region EventingHooks

        private void OnChange(IDictionary<string, string> aProperties)
        {
            // An empty value leaves the cached state as it is. Any other value counts as true only
            // if it reads "true" ignoring case, so "1" gives false.
            if (!string.IsNullOrEmpty(aProperties["toggled"]))
                iToggle = aProperties["toggled"].ToLower() == "true";
            
            if (iChange != null)
            {
                iChange(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> Change
        {
            add
            {
                if (iChange == null)
                {
                    // The widget passes the new state as the second handler argument, and it is
                    // posted as the "toggled" property that OnChange reads.
                    ControlEval(string.Format("{0}.on('ohjcheckboxchanged',function(event,toggled) {{ xappforms.tx('{1}', 'change',[['toggled',toggled]]); }});", iSelector, Id));
                }
                iChange += value;
            }
            remove
            {
                iChange -= value;
                if (iChange == null)
                {
                    ControlEval(string.Format("{0}.off('ohjcheckboxchanged');", iSelector));
                }
            }
        }

        #endregion

        protected override void OnDisabledChanged()
        {
            if (iDisabled)
            {
                // The widget is told first, and then the base class handles the change.
                DoAction("disable");
            }
            else
            {
                DoAction("enable");
            }

            base.OnDisabledChanged();
        }

    }
}

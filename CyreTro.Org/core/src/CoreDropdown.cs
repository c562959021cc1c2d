/*
 * Wraps a select element built from a key/value dictionary that is copied in the constructor. A
 * handler for the page's change event records the chosen value and then raises Change. Value stays
 * null until the first change arrives.
 */
using CyreTro.Os.App;
using System.Collections.Generic;
using System.Linq;
using System;

namespace CyreTro.Org
{
    public class CoreDropdown : Control, IDropdownControl
    {
        private Dictionary<String, String> iValues;
        private String iValue;

        internal CoreDropdown(IModuleControl aModuleControl, IDictionary<String, String> aValues)
            : base(ControlArgs.TrivialElement(aModuleControl, "select"))
        {
            // Copying means later edits to the caller's dictionary do not affect this control; a
            // null dictionary makes the Dictionary constructor throw ArgumentNullException.
            iValues = new Dictionary<String, String>(aValues);
            UpdateValues();
            ControlRegisterEventHandler("change", OnChange);
        }

        private void UpdateValues()
        {
            // Each pair becomes a two-element array, key first and value wrapped as a JsonString,
            // in the dictionary's enumeration order.
            new JsonArray(from kvp in iValues
                          select new JsonArray {
                        kvp.Key,
                        new JsonString(kvp.Value)
                          }
                                );
        }

        private void OnChange(IDictionary<String, String> aValue)
        {
            // The value is stored before Change fires, so handlers can read Value; event data
            // without a "value" key throws KeyNotFoundException.
            iValue = aValue["value"];
            if (Change != null) Change(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> Change;

        /// <summary>
        /// Holds only what the last change event reported, not a value set from code.
        /// </summary>
        public String Value
        {
            get { return iValue; }
        }

        uint IBasicControl.FadeIn
        {
            get { return base.FadeIn; }
            set { base.FadeIn = value; }
        }

        uint IBasicControl.FadeOut
        {
            get { return base.FadeOut; }
            set { base.FadeOut = value; }
        }

        bool IBasicControl.Visible
        {
            get { return base.Visible; }
            set { base.Visible = value; }
        }

        bool IBasicControl.Disabled
        {
            get { return base.Disabled; }
            set { base.Disabled = value; }
        }

        void IBasicControl.AddClass(string[] aClasses)
        {
            base.AddClass(aClasses);
        }

        void IBasicControl.RemoveClass(string[] aClasses)
        {
            base.RemoveClass(aClasses);
        }

        String IControl.Id
        {
            get { return base.Id; }
        }
    }
}

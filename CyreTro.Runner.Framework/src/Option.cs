/*
 * Holds one string setting: the constructor makes the default the current value, and Set replaces
 * it only when the new string differs in content, so subscribers hear of real changes only.
 */
using System;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// A setting the runner keeps for the app, held as a string. Set raises EventValueChanged on
    /// the caller's thread when the value changes.
    /// </summary>
    public abstract class Option
    {
        private readonly string iId;
        private readonly string iName;
        private readonly string iDescription;
        /// <summary>
        /// The only field that changes; it starts as the default and only Set writes it.
        /// </summary>
        private string iValue;

        protected Option(string aId, string aName, string aDescription, string aDefault)
        {
            iId = aId;
            iName = aName;
            iDescription = aDescription;
            iValue = aDefault;
        }

        public event EventHandler EventValueChanged;

        public string Id
        {
            get { return iId; }
        }

        public string Name
        {
            get { return iName; }
        }

        public string Description
        {
            get { return iDescription; }
        }

        public string Value
        {
            get { return iValue; }
        }

        public void Set(string aValue)
        {
            // Strings compare by content here, so setting null over a null value raises nothing.
            if (aValue != iValue)
            {
                iValue = aValue;
                // Copying the handler first means a subscriber removed after the null check cannot
                // leave a null to call.
                EventHandler changed = EventValueChanged;
                if (changed != null)
                {
                    changed(this, EventArgs.Empty);
                }
            }
        }
    }
}

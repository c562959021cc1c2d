/*
 * Gives a control an overflow event and an Overflowed flag, using evaluation and registration
 * callbacks supplied by the owner. The server-side handler is registered once in the constructor.
 * The page listener is bound when the first subscriber arrives and unbound when the last one
 * leaves.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Org
{
    internal class OverflowHelper
    {
        private const string kOverflowParam = "overflowed";
        private const string kOverflowEvent = "overflow";

        private readonly CyreTro.Os.App.IControl iControl;
        private readonly Action<string> iEval;
        private readonly string iSelector;

        private EventHandler<EventArgs> iOverflow;

        public OverflowHelper(CyreTro.Os.App.IControl aControl, Action<string> aEval, Action<string, Action<IDictionary<string, string>>> aRegister, string aSelector)
        {
            iControl = aControl;
            iEval = aEval;
            iSelector = aSelector;

            aRegister(kOverflowEvent, OnOverflow);
        }

        public bool Overflowed { get; private set; }

        private void OnOverflow(IDictionary<string, string> aProperties)
        {
            bool overflow;
            // Overflowed changes only when the page sends a value that parses as a boolean. A
            // missing, empty or malformed value keeps the previous state, but subscribers are
            // still notified.
            if (aProperties.ContainsKey(kOverflowParam) && !String.IsNullOrEmpty(aProperties[kOverflowParam]) && Boolean.TryParse(aProperties[kOverflowParam], out overflow))
            {
                Overflowed = overflow;
            }

            if (iOverflow != null)
            {
                // The sender passed to handlers is the owning control, not this helper.
                iOverflow(iControl, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> Overflow
        {
            add
            {
                if (iOverflow == null)
                {
                    // Builds the text "'overflowed', overflowed", so the page sends
                    // [['overflowed', value]], where value is the listener's second argument.
                    var param = string.Format("'{0}', {0}", kOverflowParam);
                    var eval = string.Format("{0}.on('{2}', function(e, {3}) {{ xappforms.tx('{1}', '{2}',[[{4}]]); }});", iSelector, iControl.Id, kOverflowEvent, kOverflowParam, param);
                    iEval(eval);
                }
                iOverflow += value;
            }
            remove
            {
                iOverflow -= value;
                // Removing the last handler unbinds the page listener, so further overflow reports
                // stop arriving until someone subscribes again.
                if (iOverflow == null)
                {
                    var eval = string.Format("{0}.off('overflow');", iSelector);
                    iEval(eval);
                }
            }
        }
    }

    public enum EScrollType
    {
        eVertical,
        eHorizontal
    }
}

/*
 * Abstract base for controls that raise Click; the event's add and remove accessors forward each
 * handler to ClickAdd and ClickRemove.
 */
using System;

namespace CyreTro.Os.App
{
    public abstract class ClickableControl : Control
    {
        protected ClickableControl(ControlArgs aArgs)
            : base(aArgs)
        {
        }

        public event EventHandler<EventArgs> Click
        {
            add { ClickAdd(value); }
            remove { ClickRemove(value); }
        }
    }
}

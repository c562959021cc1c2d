/*
 * Wraps a client-side hold button. Its options go into data attributes, and its contents are
 * written into it as HTML. Three client events, change, vmousedown and vmouseup, come back through
 * registered handlers that raise matching C# events. Each event's client listener is attached when
 * the first handler subscribes and removed when the last one leaves, so the client only posts
 * events that have a listener. StopHold, DisableHold and EnableHold pass a named action to the
 * widget through DoAction.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JHoldButtonOptions
    {
        public JHoldButtonOptions()
        {
            Disabled = false;
            HoldDelay = 200;
            Delay = 500;
        }
        public Boolean Disabled { get; set; }
        public Int32 HoldDelay { get; set; }
        public Int32 Delay { get; set; }
    }

    public class JHoldButton : JControl
    {
        private EventHandler<EventArgs> iChange;
        private EventHandler<EventArgs> iVmousedown;
        private EventHandler<EventArgs> iVmouseup;

		internal JHoldButton(IModuleControl aModuleControl, JHoldButtonOptions aOptions, string aContents)
			: base(ControlArgs.DataElement(aModuleControl, "div",
				"ohj", "ohjholdbutton",
				"isdisabled", aOptions.Disabled ? "true" : "false",
				"delay", aOptions.Delay.ToString(),
				"holddelay", aOptions.HoldDelay.ToString()))
		{
            // aContents is JSON-encoded into a .html call, so it is inserted as markup rather than
            // plain text.
            ControlEval(iSelector + ".html(" + aContents.EncodeJsonString() + ");");
            ControlRegisterEventHandler("change", OnChange);
            ControlRegisterEventHandler("vmousedown", OnVmousedown);
            ControlRegisterEventHandler("vmouseup", OnVmouseup);
		}

        private void OnVmousedown(IDictionary<string, string> aProperties)
        {
            // Mouse events are dropped while the button is disabled or hidden; OnChange raises
            // Change without this check.
            if (iVmousedown != null && !Disabled && Visible)
            {
                iVmousedown(this, new EventArgs());
            }
        }
        private void OnVmouseup(IDictionary<string, string> aProperties)
        {
            if (iVmouseup != null && !Disabled && Visible)
            {
                iVmouseup(this, new EventArgs());
            }
        }

        public void StopHold()
        {
            DoAction("stopHold", null);
        }

        public void DisableHold()
        {
            DoAction("disableHold", null);
        }

        public void EnableHold()
        {
            DoAction("enableHold", null);
        }

        private void OnChange(IDictionary<string, string> aProperties)
        {
            if (iChange != null)
            {
                iChange(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> Vmousedown
        {
            add
            {
                // Only the first subscriber binds the client listener; later subscribers share it,
                // so each event is posted once.
                if (iVmousedown == null)
                {
                    ControlEval(string.Format("{0}.on('vmousedown',function(event) {{ xappforms.tx('{1}', 'vmousedown',[]); }});", iSelector, this.Id));
                }
                iVmousedown += value;
            }

            remove
            {
                iVmousedown -= value;
                // Once the last handler is removed the listener is unbound. Removing a handler
                // that was never added also leaves the field null, so .off is sent then as well.
                if (iVmousedown == null)
                {
                    ControlEval(string.Format("{0}.off('vmousedown');", iSelector));
                }
            }
        }

        public event EventHandler<EventArgs> Vmouseup
        {
            add
            {
                if (iVmouseup == null)
                {
                    ControlEval(string.Format("{0}.on('vmouseup',function(event) {{ xappforms.tx('{1}', 'vmouseup',[]); }});", iSelector, this.Id));
                }
                iVmouseup += value;
            }

            remove
            {
                iVmouseup -= value;
                if (iVmouseup == null)
                {
                    ControlEval(string.Format("{0}.off('vmouseup');", iSelector));
                }
            }
        }

        public event EventHandler<EventArgs> Change
        {
            add
            {
                if (iChange == null)
                {
                    // stopPropagation keeps the change event from reaching ancestor elements on
                    // the client.
                    ControlEval(string.Format("{0}.on('change',function(e) {{ xappforms.tx('{1}', 'change',[]); e.stopPropagation(); }});", iSelector, this.Id));
                }
                iChange += value;
            }

            remove
            {
                iChange -= value;
                if (iChange == null)
                {
                    // Removing the listener stops the client from posting change to the server.
                    ControlEval(string.Format("{0}.off('change');", iSelector));
                }
            }
        }
    }
}

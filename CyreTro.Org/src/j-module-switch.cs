/*
 * Defines the options and the server side of an on/off switch widget. The constructor writes the
 * initial state and both labels into the "ohjswitch" element and registers a server handler for
 * "toggle". The client script that posts toggles is installed only while Toggle has subscribers.
 * Value and both labels keep local copies, which are updated first and then pushed to the widget.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JSwitchOptions
    {
        /// <summary>
        /// Defaults: off, with the labels "ON" and "OFF".
        /// </summary>
        public JSwitchOptions()
        {
            this.State = false;
            this.OnLabel = "ON";
            this.OffLabel = "OFF";
        }
        public bool State { get; set; }
        public String OnLabel { get; set; }
        public String OffLabel { get; set; }
    }

    public class JSwitch : JControl
    {
        private bool iValue;
        private EventHandler<EventArgs> iToggle;
        private String iOnLabel;
        private String iOffLabel;

        internal JSwitch(IModuleControl aModuleControl, JSwitchOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, "div",
                                           "ohj", "ohjswitch",
                                           "state", aOptions.State ? "true" : "false",
                                           "onlabel", aOptions.OnLabel,
                                           "offlabel", aOptions.OffLabel))
        {
            this.iValue = aOptions.State;
            this.iOnLabel = aOptions.OnLabel;
            this.iOffLabel = aOptions.OffLabel;

            ControlRegisterEventHandler("toggle", OnToggle);
        }

        private void OnToggle(IDictionary<string, string> aProperties)
        {
            // Only a "value" of "true" in any letter case turns the switch on; an empty or other
            // string turns it off. The message must carry a "value" key.
            iValue = !String.IsNullOrEmpty(aProperties["value"]) && aProperties["value"].ToLower() == "true" ? true : false;

            if (iToggle != null)
            {
                iToggle(this, new EventArgs());
            }
        }
        public event EventHandler<EventArgs> Toggle
        {
            add
            {
                if (iToggle == null)
                {
                    // The client handler is bound only for the first subscriber, so it is not
                    // attached twice, and it is unbound once the last subscriber leaves.
                    ControlEval(String.Format("{0}.on('toggle',function(event,val) {{ xappforms.tx('{1}', 'toggle', [['value',val.toString()]]); }});", iSelector, Id));
                }
                iToggle += value;
            }
            remove
            {
                iToggle -= value;
                if (iToggle == null)
                {
                    ControlEval(String.Format("{0}.off('toggle');", iSelector));
                }
            }
        }

        public bool Value
        {
            get { return iValue; }
            set
            {
                iValue = value;
                // The second argument true is sent with every state change made from the server;
                // Toggle is not raised by this setter.
                ControlEval(String.Format("{0}.data('ohj').setState({1}, true);", iSelector, value ? "true" : "false"));
            }
        }

        public String OnLabel
        {
            get { return this.iOnLabel; }
            // The label is sent as an encoded script string, so a quote in the text is kept.
            set
            {
                this.iOnLabel = value;
                ControlEval(String.Format("{0}.data('ohj').setOnLabel({1});", iSelector, value.EncodeJsonString()));
            }
        }

        public String OffLabel
        {
            get { return this.iOffLabel; }
            set
            {
                this.iOffLabel = value;
                // Works like OnLabel but calls setOffLabel.
                ControlEval(String.Format("{0}.data('ohj').setOffLabel({1});", iSelector, value.EncodeJsonString()));
            }
        }
    }
}

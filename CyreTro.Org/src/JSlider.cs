/*
 * Wraps a client-side slider. The value and limits are cached on the server, and their setters
 * send the matching action to the widget. Drag start, dragging and drag end come from the client
 * with the current value. Each handler stores that value before raising its event, so handlers see
 * the new Value. A drag event's client listener is bound only while it has subscribers, so iValue
 * follows the user's drags only while at least one drag event is subscribed.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JSliderOptions
    {
        public JSliderOptions()
        {
            MaxValue = 100;
            MinValue = 0;
            Step = 1;
            Value = 0;
        }
        public int MaxValue { get; set; }
        public int MinValue { get; set; }
        public int Step { get; set; }
        public int Value { get; set; }
    }

    public class JSlider : JControl, ISlider
    {
        private EventHandler<EventArgs> iDragging;
        private EventHandler<EventArgs> iDragEnd;
        private EventHandler<EventArgs> iDragStart;

        private int iValue;
        private int iMaxValue;
        private int iMinValue;

        internal JSlider(IModuleControl aModuleControl, JSliderOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, "div", 
            "ohj", "ohjslider", 
            "maxvalue", aOptions.MaxValue.ToString(),
            "minvalue", aOptions.MinValue.ToString(),
            "step", aOptions.Step.ToString(),
            "value", aOptions.Value.ToString()))
        {
            // The data attributes already give the widget these values, so the fields are set
            // directly instead of through the setters.
            iMaxValue = aOptions.MaxValue;
            iMinValue = aOptions.MinValue;
            // Step goes to the widget only as an attribute; no field keeps it.
            iValue = aOptions.Value;

            ControlRegisterEventHandler("ohjdragging", OnDragging);
            ControlRegisterEventHandler("ohjdragend", OnDragEnd);
            ControlRegisterEventHandler("ohjdragstart", OnDragStart);
        }

        public Int32 Value
        {
            get
            {
                return iValue;
            }
            set
            {				
				iValue = value;
                // The value is cached and sent as given, with no check against MinValue or
                // MaxValue.
                DoAction("setValue", value.ToString());
            }
        }

        public int MaxValue
        {
            get
            {
                return iMaxValue;
            }
            set
            {
                iMaxValue = value;
                DoAction("setMaxValue", value.ToString());
            }
        }


        public int MinValue
        {
            get
            {
                return iMinValue;
            }
            set
            {
                iMinValue = value;
                DoAction("setMinValue", value.ToString());
            }
        }

        public void SetLabel(String value)
        {
            DoAction("setLabel", StringVal(value));
        }

        public void SetReadonly(bool ro)
        {
            // ToLower sends "true"/"false", the form JavaScript uses for booleans.
            DoAction("setReadonly", ro.ToString().ToLower());
        }

        public void SetIndeterminate(bool aIndeterminate)
        {
            DoAction("setIndeterminate", aIndeterminate.ToString().ToLower());
        }

        #region Event handlers
        /// <summary>
        /// The value comes from the 'ohjdragstart' post bound in DragStart's add accessor.
        /// </summary>
        private void OnDragStart(IDictionary<string, string> aProperties)
        {
            Int32 value;
            // An empty or non-numeric value keeps the previous iValue, but the event is still
            // raised.
            if (!string.IsNullOrEmpty(aProperties["value"]) && Int32.TryParse(aProperties["value"], out value))
            {
                iValue = value;                
            }
            if (iDragStart != null)
            {
                iDragStart(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> DragStart
        {
            add
            {
                // The listener posts the value the widget passes as the second handler argument.
                if (iDragStart == null)
                {
                    ControlEval(string.Format("{0}.on('ohjdragstart',function(event,value) {{ xappforms.tx('{1}', 'ohjdragstart',[['value',value]]); }});", iSelector, this.Id));
                }
                iDragStart += value;
            }

            remove
            {
                iDragStart -= value;
                // Once the last handler is removed, .off stops the client posting this event.
                if (iDragStart == null)
                {
                    ControlEval(string.Format("{0}.off('ohjdragstart');", iSelector));
                }
            }
        }

        private void OnDragging(IDictionary<string, string> aProperties)
        {
            Int32 value;
            // The same update-then-raise order as OnDragStart, so Dragging handlers read the value
            // under the pointer.
            if (!string.IsNullOrEmpty(aProperties["value"]) && Int32.TryParse(aProperties["value"], out value))
            {
                iValue = value;                
            }
            if (iDragging != null)
            {
                iDragging(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> Dragging
        {
            add
            {
                if (iDragging == null)
                {
                    ControlEval(string.Format("{0}.on('ohjdragging',function(event,value) {{ xappforms.tx('{1}', 'ohjdragging',[['value',value]]); }});", iSelector, this.Id));
                }
                iDragging += value;
            }

            remove
            {
                iDragging -= value;
                if (iDragging == null)
                {
                    ControlEval(string.Format("{0}.off('ohjdragging');", iSelector));
                }
            }
        }

        private void OnDragEnd(IDictionary<string, string> aProperties)
        {
            Int32 value;
            // On drag end the last parsed value stays cached, so Value gives the final position
            // after the drag.
            if (!string.IsNullOrEmpty(aProperties["value"]) && Int32.TryParse(aProperties["value"], out value))
            {
                iValue = value;                
            }
            if (iDragEnd != null)
            {
                iDragEnd(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> DragEnd
        {
            add
            {
                if (iDragEnd == null)
                {
                    ControlEval(string.Format("{0}.on('ohjdragend',function(event,value) {{ xappforms.tx('{1}', 'ohjdragend',[['value',value]]); }});", iSelector, this.Id));
                }
                iDragEnd += value;
            }

            remove
            {
                iDragEnd -= value;
                if (iDragEnd == null)
                {
                    ControlEval(string.Format("{0}.off('ohjdragend');", iSelector));
                }
            }
        }
        #endregion
    }
}

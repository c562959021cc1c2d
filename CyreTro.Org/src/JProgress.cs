/*
 * Wraps a client-side progress widget. The constructor writes the options as data attributes, then
 * assigns Value and MaxValue through their setters so the cached fields match and the widget also
 * receives both as calls. Disabled changes are sent to the widget before the base class handles
 * them.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JProgressOptions
    {
        public JProgressOptions()
        {
            this.Circular = false;
            this.Value = 0;
            this.MaxValue = 100;
        }
        public bool Circular { get; set; }
        public Int32 Value { get; set; }
        public Int32 MaxValue { get; set; }
    }

	/// <summary>
	/// Represents an instance of ohjprogress control. A progress bar
	/// </summary>
	public class JProgress : JControl, IProgress
	{
        private int progressValue;
        private int maxValue;

        internal JProgress(IModuleControl aModuleControl, JProgressOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, "div", 
            "ohj", "ohjprogress", 
            "circular", aOptions.Circular ? "true" : "false", 
            "value", aOptions.Value.ToString(),
            "maxvalue", aOptions.MaxValue.ToString()))
		{
            // Setting these here fills the cached fields; the order sends setProgress before
            // setMaxValue.
            Value = aOptions.Value;
            MaxValue = aOptions.MaxValue;
		}

        public int MaxValue
        {
            get
            {
                return this.maxValue;
            }
            set
            {
                // The field is cached so the getter needs no round trip to the client.
                maxValue = value;
                DoAction("setMaxValue", value.ToString());
            }
        }

        public int Value  
        {
            get
            {
                return progressValue;
            }
            set
            {
				progressValue = value;
                // The value is not checked against MaxValue before it is sent.
                ControlEval(string.Format("{0}.data('ohj').setProgress({1});", iSelector, progressValue));
            }
        }

        protected override void OnDisabledChanged()
        {            
            ControlEval(string.Format("{0}.data('ohj').setDisabled({1});", iSelector, Disabled ? "true" : "false"));
            base.OnDisabledChanged();
        }

        public void SetIndeterminate(bool aIndeterminate)
        {
            // ToLower turns .NET's "True"/"False" into the lowercase form JavaScript expects.
            DoAction("setIndeterminate", aIndeterminate.ToString().ToLower());
        }
    }    
}

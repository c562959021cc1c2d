using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
	/// <summary>
	/// Represents a span element, the purpose of which is to display a label.
	/// </summary>
	public class JLabel : Control, ILabelControl
	{
        private readonly OverflowHelper iOverflowHelper;       

        #region Private members
        private string iText;
        private EventHandler<EventArgs> iVclick;
        #endregion

        /// <summary>
        /// The text is sent as plain text, so markup in aText is not rendered; unselectable stops
        /// text selection on older browsers.
        /// </summary>
        internal JLabel(IModuleControl aModuleControl, string aText)
            : base(ControlArgs.TrivialElement(aModuleControl, "span"))
        {                        
            ControlEval(iSelector + ".text(" + aText.EncodeJsonString() + ")");
            iText = aText;
            ControlSetAttribute("unselectable", "on");
            ControlRegisterEventHandler("vclick", OnVclick);
            iOverflowHelper = new OverflowHelper(this, ControlEval, ControlRegisterEventHandler, iSelector);
        }       

        private void OnVclick(IDictionary<string, string> aProperties)
        {
            // Clicks are dropped while disabled or hidden, even if the browser still delivers
            // them.
            if (iVclick != null && !Disabled && Visible)
            {
                iVclick(this, new EventArgs());
            }
        }

        /// <summary>
        /// Accessors and mutators for the control
        /// </summary>
        public string Text
        {
            get
            {
                return iText;
            }
            // Later updates use ControlSetText, like the constructor, so the text set here is
            // not parsed as markup.
            set
            {
                iText = value;
                ControlSetText(value);
            }
        }

        public void RemoveLinks()
        {
            ControlEval(string.Format("{0}.removeLinks()", iSelector));
        }

        public event EventHandler<EventArgs> Vclick
        {
            // The browser handler is attached only when the first subscriber arrives, so no round
            // trips are made for an unobserved label. The click is stopped from reaching enclosing
            // elements.
            add
            {
                if (iVclick == null)
                {
                    ControlEval(string.Format("{0}.on('vclick',function(e) {{ xappforms.tx('{1}', 'vclick',[]); $.fn.stopEvent(e); }}); ", iSelector, this.Id));
                }
                iVclick += value;
            }

            // The handler is detached once the last subscriber is gone; removing a handler that
            // was never added can also reach null and detach.
            remove
            {
                iVclick -= value;
                if (iVclick == null)
                {
                    ControlEval(string.Format("{0}.off('vclick');", iSelector));
                }
            }
        }

        /// <summary>
        /// Whether any of the children has overflowed the container bounds.
        /// </summary>
        public bool Overflowed { get { return iOverflowHelper.Overflowed; }}

        /// <summary>
        /// Notification of overflow state change
        /// </summary>
        public event EventHandler<EventArgs> Overflow
        {
            add
            {
                iOverflowHelper.Overflow += value;
            }

            remove
            {
                iOverflowHelper.Overflow -= value;
            }
        }

        /// <summary>
        /// Trigger Overflow event, if the container size has changed for this control.
        /// </summary>
        public void TriggerOverflowEvent()
        {
            // Fires the namespaced resize event the overflow helper listens for, making it recheck
            // this label without a real window resize.
            ControlEval(string.Format("$(window).trigger('vresize.{0}');", this.Id));
        }

        #region IBasicControl members
        uint IBasicControl.FadeIn
        {
            get
            {
                return this.FadeIn;
            }
            set
            {
                this.FadeIn = value;
            }
        }

        uint IBasicControl.FadeOut
        {
            get
            {
                return this.FadeOut;
            }
            set
            {
                this.FadeOut = value;
            }
        }

        bool IBasicControl.Visible
        {
            get
            {
                return this.Visible;
            }
            set
            {
                this.Visible = value;
            }
        }

        bool IBasicControl.Disabled
        {
            get
            {
                return this.Disabled;
            }
            set
            {
                this.Disabled = value;
            }
        }

        void IBasicControl.AddClass(params string[] aClasses)
        {
            base.AddClass(aClasses);
        }

        void IBasicControl.RemoveClass(params string[] aClasses)
        {
            base.RemoveClass(aClasses);
        }

        string IControl.Id
        {
            get { return base.Id; }
        }
        #endregion
    }
}

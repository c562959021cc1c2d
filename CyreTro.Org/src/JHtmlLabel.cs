/*
 * A span label that shows HTML, reports clicks as Vclick and reports overflow through
 * OverflowHelper. Its text is set by running .html() with a JSON-encoded string, and the last
 * value is kept for the Text getter. OverflowHelper gets this control's eval and handler
 * registration functions, so it can bind its own page handlers and track Overflowed. The explicit
 * IBasicControl and IControl members forward to the base class.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JHtmlLabel : Control, ILabelControl
    {
        private readonly OverflowHelper iOverflowHelper;
        private string iHtml;
        private EventHandler<EventArgs> iVclick;

        internal JHtmlLabel(IModuleControl aModuleControl, string aText)
            : base(ControlArgs.TrivialElement(aModuleControl, "span"))
        {
            // The text goes through .html(), so any markup in it is rendered, not escaped.
            // EncodeJsonString makes it a valid JavaScript string literal.
            ControlEval(iSelector + ".html(" + aText.EncodeJsonString() + ")");
            iHtml = aText;
            // The unselectable attribute is set to "on", so the label's text is not selectable in
            // browsers that honour this attribute.
            ControlSetAttribute("unselectable", "on");

            ControlRegisterEventHandler("vclick", OnVclick);

            // The helper is created last, after the element and its content exist, and it shares
            // this control's selector.
            iOverflowHelper = new OverflowHelper(this, ControlEval, ControlRegisterEventHandler, iSelector);
        }

        private void OnVclick(IDictionary<string, string> aProperties)
        {
            // Clicks that arrive while the label is disabled or hidden are dropped.
            if (iVclick != null && !Disabled && Visible)
            {
                iVclick(this, new EventArgs());
            }
        }

        public string Text
        {
            get
            {
                // This returns the last value set, not the HTML currently in the page. RemoveLinks
                // does not change it.
                return iHtml;
            }

            set
            {
                iHtml = value;
                ControlEval(iSelector + ".html(" + iHtml.EncodeJsonString() + ")");
            }
        }

        public void RemoveLinks()
        {
            // Calls the page's removeLinks plugin on this element. Only the page content changes.
            ControlEval(string.Format("{0}.removeLinks()", iSelector));
        }
        
        #region EventingHooks

        public event EventHandler<EventArgs> Vclick
        {
            add
            {
                if (iVclick == null)
                {
                    // $.fn.stopEvent is called on the click, so the label's click is not also
                    // handled by enclosing elements.
                    ControlEval(string.Format("{0}.on('vclick',function(e) {{ xappforms.tx('{1}', 'vclick',[]); $.fn.stopEvent(e); }}); ", iSelector, Id));
                }
                iVclick += value;
            }
            remove
            {
                iVclick -= value;
                if (iVclick == null)
                {
                    ControlEval(string.Format("{0}.off('vclick');", iSelector));
                }
            }
        }

        #endregion

        /// <summary>
        /// The value comes from OverflowHelper, which updates it from page events.
        /// </summary>
        public bool Overflowed
        {
            get
            {
                return iOverflowHelper.Overflowed;
            }
        }

        public event EventHandler<EventArgs> Overflow
        {
            add
            {
                // Subscriptions pass straight to the helper, which owns the delegate and any page
                // binding.
                iOverflowHelper.Overflow += value;
            }

            remove
            {
                iOverflowHelper.Overflow -= value;
            }
        }

        public void TriggerOverflowEvent()
        {
            // The window 'vresize' event is triggered with this control's Id as the namespace, so
            // only handlers bound under that namespace run.
            ControlEval(string.Format("$(window).trigger('vresize.{0}');", Id));
        }

        #region isIBasicControl

        /// <summary>
        /// These explicit members only forward to the base class.
        /// </summary>
        uint IBasicControl.FadeIn
        {
            get
            {
                return base.FadeIn;

            }
            set
            {
                base.FadeIn = value;
            }
        }

        uint IBasicControl.FadeOut
        {
            get
            {
                return base.FadeOut;
            }
            set
            {
                base.FadeOut = value;
            }
        }

        bool IBasicControl.Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
            }
        }

        bool IBasicControl.Disabled
        {
            get
            {
                return base.Disabled;
            }
            set
            {
                base.Disabled = value;
            }
        }

        void IBasicControl.AddClass(string[] aClasses)
        {
            base.AddClass(aClasses);
        }

        void IBasicControl.RemoveClass(string[] aClasses)
        {
            base.RemoveClass(aClasses);
        }

        string IControl.Id
        {
            get
            {
                return base.Id;
            }
        }

        #endregion
    }
}

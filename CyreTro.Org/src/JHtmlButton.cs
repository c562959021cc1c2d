/*
 * A div button whose inner HTML is set from the server and whose clicks are sent back as Vclick. A
 * page 'vclick' handler is bound on the first subscriber and removed after the last one. OnVclick
 * raises the event only while the control is enabled and visible.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JHtmlButton : JControl
    {
        private string iHtml;
        private EventHandler<EventArgs> iVclick;

        internal JHtmlButton(IModuleControl aModuleControl, string aContents)
            : base(ControlArgs.DataElement(aModuleControl, "div", new string[] { "ohj", "ohjbutton" }))
        {
            // The constructor sets the initial contents through the Html setter, so they reach the
            // page by the same ControlSetHtml path as later changes.
            Html = aContents;

            ControlRegisterEventHandler("vclick", OnVclick);
        }

        private void OnVclick(IDictionary<string, string> aProperties)
        {
            if (iVclick != null && !Disabled && Visible)
            {
                iVclick(this, new EventArgs());
            }
        }

        #region Properties
        
        public string Html
        {
            get
            {
                return iHtml;
            }

            set
            {
                iHtml = value;
                // The cache is updated before the page. The getter returns the last value set, not
                // HTML read back from the page.
                ControlSetHtml(value);
            }
        }

        #endregion

        #region EventingHooks

        public event EventHandler<EventArgs> Vclick
        {
            add
            {
                if (iVclick == null)
                {
                    // $.fn.stopEvent is called on the click, so a button inside another clickable
                    // element is not handled twice.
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
    }
}

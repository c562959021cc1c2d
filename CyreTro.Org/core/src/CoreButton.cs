/*
 * A clickable div with class button whose caption is plain text. The caption is stored in a field
 * and pushed to the page once in the constructor and again on each set. The interface members
 * forward to the ClickableControl base.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class CoreButton : ClickableControl, IButtonControl
    {
        private String iText;

        internal CoreButton(IModuleControl aModuleControl, String aText)
            : base(ControlArgs.ElementWithAttributes(aModuleControl, "div", "unselectable", "on", "class", "button"))
        {
            // The caption is passed through EncodeJsonString so it reaches the element's text()
            // call as a string argument inside the evaluated script.
            ControlEval(iSelector + ".text(" + aText.EncodeJsonString() + ");");
            iText = aText;
        }

        public String Text
        {
            get { return iText; }
            set 
            {
                iText = value;
                // The field is updated before the page is told, so Text reads the new caption at
                // once.
                ControlSetText(value);
            }
        }

        uint IBasicControl.FadeIn
        {
            get { return base.FadeIn; }
            set { base.FadeIn = value; }
        }

        uint IBasicControl.FadeOut
        {
            get { return base.FadeOut; }
            set { base.FadeOut = value; }
        }

        bool IBasicControl.Visible
        {
            get { return base.Visible; }
            set { base.Visible = value; }
        }

        bool IBasicControl.Disabled
        {
            get { return base.Disabled; }
            set { base.Disabled = value; }
        }

        void IBasicControl.AddClass(string[] aClasses)
        {
            base.AddClass(aClasses);
        }

        void IBasicControl.RemoveClass(string[] aClasses)
        {
            base.RemoveClass(aClasses);
        }

        String IControl.Id
        {
            get { return base.Id; }
        }

        event EventHandler<EventArgs> IClickableControl.Click
        {
            add { base.Click += value; }
            remove { base.Click -= value; }
        }
    }
}

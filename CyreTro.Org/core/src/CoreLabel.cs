/*
 * A span that shows plain text and cannot be selected. The text is held in a field and pushed to
 * the page at construction and on each set. The interface members forward to the Control base.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class CoreLabel : Control, ILabelControl
    {
        private String iText;

        internal CoreLabel(IModuleControl aModuleControl, String aText)
            :base(ControlArgs.ElementWithAttributes(aModuleControl, "span", 
                "unselectable", "on"))
        {
            // EncodeJsonString embeds the text as a string argument to text() in the evaluated
            // script, so it is shown as text rather than parsed.
            ControlEval(iSelector + ".text(" + aText.EncodeJsonString() + ");");
            iText = aText;
        }

        public String Text
        {
            get { return iText; }
            set 
            {
                iText = value;
                // The field changes first, so the getter already returns the new text.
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
    }
}

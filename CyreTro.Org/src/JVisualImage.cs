/*
 * Shows an image as a clickable img element. It starts with a placeholder src of "#" and an
 * onmousedown that returns false, which cancels the browser's default mousedown action, such as
 * dragging the image. Setting Uri stores the new address and sends the src change through the
 * parent control's ControlEval rather than this control's own. Clicks come from the
 * ClickableControl base, exposed through the explicit IClickableControl.Click.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JVisualImage : ClickableControl, IImageControl
    {
        readonly IVisualControl iParent;
        private string iUri;

        internal JVisualImage(IModuleControl aModuleControl, IVisualControl aParent)
            : base(ControlArgs.ElementWithAttributes(aModuleControl, "img", "src", "#", "onmousedown", "return false"))
        {
            // The parent is kept because the Uri setter sends its script through the parent's
            // ControlEval.
            iParent = aParent;
        }

        public string Uri
        {
            get
            {
                return iUri;
            }
            set
            {
                iUri = value;
                // EncodeJsonString turns the URI into a quoted JavaScript string literal, so
                // quotes in it cannot end the attr call early.
                iParent.ControlEval(string.Format("{0}.attr('{1}',{2})", iSelector, "src", value.EncodeJsonString()));
            }
        }

        #region IBasicControl Members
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

        /// <summary>
        /// Maps the interface's Click event straight onto the base class's Click event.
        /// </summary>
        event EventHandler<EventArgs> IClickableControl.Click
        {
            add
            {
                base.Click += value;
            }

            remove
            {
                base.Click -= value;
            }
        }

        #endregion
    }
}

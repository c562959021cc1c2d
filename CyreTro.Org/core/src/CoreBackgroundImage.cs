/*
 * Wraps a div that shows a URI as its CSS background image and can also hold child controls. The
 * URI is kept in a field, so reading Uri returns the last value given and does not read back from
 * the page. Adding, inserting, moving and removing children, and the explicit IBasicControl,
 * IControl and IClickableControl members, all forward straight to the ContainerControl base.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class CoreBackgroundImage : ContainerControl, IContainerControl, IImageControl
    {
        private string iUri;

        /// <summary>
        /// The element starts with unselectable set to on and an inline style holding only the
        /// image; for example a URI of a.png gives background-image:url(a.png).
        /// </summary>
        internal CoreBackgroundImage(IModuleControl aModuleControl, String aUri)
            : base(ControlArgs.ElementWithAttributes(aModuleControl, "div",
                                                   "unselectable", "on",
                                                   "style", "background-image:url(" + aUri + ")"))
        {
            iUri = aUri;
        }

        public String Uri
        {
            get { return iUri; }
            set 
            {
                iUri = value;
                // Sets the style attribute to the same single declaration the constructor builds,
                // with the field updated first so the getter matches what was sent.
                ControlSetAttribute("style", String.Format("background-image:url({0})", value));
            }
        }

        public void Clear()
        {
            ControlClear();
        }

        public void Add(IControl aControl)
        {
            ControlAdd(aControl);
        }

        public void Insert(IControl aControl, uint aIndex)
        {
            ControlInsert(aControl, aIndex);
        }

        public void Move(uint aFrom, uint aTo)
        {
            ControlMove(aFrom, aTo);
        }

        public void Remove(uint aIndex)
        {
            ControlRemove(aIndex);
        }

        /// <summary>
        /// The explicit interface members below pass through to the base so the control satisfies
        /// both interfaces with one set of state.
        /// </summary>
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

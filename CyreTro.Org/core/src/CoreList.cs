/*
 * An unordered list element whose children are managed by index. Clearing, adding, inserting,
 * moving and removing children, and every interface member, pass straight to the ContainerControl
 * base.
 */
using CyreTro.Os.App;
using System;

namespace CyreTro.Org
{
    public class CoreList : ContainerControl, IContainerControl
    {
        internal CoreList(IModuleControl aModuleControl)
            : base(ControlArgs.TrivialElement(aModuleControl, "ul"))
        {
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
            // The index is unsigned, so it can never be negative; whether it may point past the
            // end is decided by the base.
            ControlInsert(aControl, aIndex);
        }

        public void Move(uint aFrom, uint aTo)
        {
            // Both positions go unchanged to the base, which performs the move on its child list
            // and the page.
            ControlMove(aFrom, aTo);
        }

        public void Remove(uint aIndex)
        {
            // Removal is by position rather than by control, so the caller must know the child's
            // current index.
            ControlRemove(aIndex);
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

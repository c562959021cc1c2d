using System;
using System.Collections;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A control whose children's elements sit inside its own, in the order of its child list.
    /// A removed child's element goes back to the hidden pool, so it can be added again.
    /// </summary>
    public abstract class ContainerControl : Control, IEnumerable<IControl>
    {
        private readonly List<IControl> iChildren;

        protected ContainerControl(ControlArgs aArgs)
            : base(aArgs)
        {
            iChildren = new List<IControl>();
        }

        public event EventHandler<EventArgs> Click
        {
            add { ClickAdd(value); }
            remove { ClickRemove(value); }
        }

        protected void ControlAdd(IControl aControl)
        {
            ControlInsert(aControl, (uint)iChildren.Count);
        }

        protected void ControlInsert(IControl aControl, uint aIndex)
        {
            Place(aControl, (int)aIndex);
            iChildren.Insert((int)aIndex, aControl);
        }

        protected void ControlMove(uint aFrom, uint aTo)
        {
            IControl control = iChildren[(int)aFrom];
            iChildren.RemoveAt((int)aFrom);
            Place(control, (int)aTo);
            iChildren.Insert((int)aTo, control);
        }

        protected void ControlRemove(uint aIndex)
        {
            IControl control = iChildren[(int)aIndex];
            iChildren.RemoveAt((int)aIndex);
            ControlEval(string.Format("{0}.append($('#{1}'))", XappFormsTabHandler.kPool, control.Id));
        }

        protected void ControlClear()
        {
            while (iChildren.Count > 0)
            {
                ControlRemove((uint)iChildren.Count - 1);
            }
        }

        /// <summary>
        /// Puts the child's element before the element now at aIndex, or last.
        /// </summary>
        private void Place(IControl aControl, int aIndex)
        {
            if (aIndex < iChildren.Count)
            {
                ControlEval(string.Format("$('#{0}').insertBefore($('#{1}'))", aControl.Id, iChildren[aIndex].Id));
            }
            else
            {
                ControlEval(string.Format("{0}.append($('#{1}'))", iSelector, aControl.Id));
            }
        }

        public IEnumerator<IControl> GetEnumerator()
        {
            return iChildren.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

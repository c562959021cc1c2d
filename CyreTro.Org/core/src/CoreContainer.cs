/*
 * A plain div container that child controls can be added to, inserted into, moved within and
 * removed from. Unlike the element-based controls, it is built from a JavaScript expression. Every
 * child operation and interface member forwards to the ContainerControl base.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class CoreContainer : ContainerControl, IContainerControl
    {
        /// <summary>
        /// The created div takes the module control's own Id as its id attribute; an Id of m1 gives
        /// $(document.createElement("div")).attr("id","m1").
        /// </summary>
        internal CoreContainer(IModuleControl aModuleControl)
            : base(ControlArgs.JavascriptExpression(aModuleControl, String.Format("$(document.createElement(\"div\")).attr(\"id\",\"{0}\")", aModuleControl.Id)))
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

        /// <summary>
        /// Positions are unsigned, so a negative index cannot be passed; any range checking is left
        /// to the base.
        /// </summary>
        public void Insert(IControl aControl, uint aIndex)
        {
            ControlInsert(aControl, aIndex);
        }

        /// <summary>
        /// Both positions are unsigned and are handed unchanged to the base move.
        /// </summary>
        public void Move(uint aFrom, uint aTo)
        {
            ControlMove(aFrom, aTo);
        }

        public void Remove(uint aIndex)
        {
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

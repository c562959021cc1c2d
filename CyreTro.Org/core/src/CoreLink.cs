/*
 * Wraps an anchor that can hold child controls and whose target follows its href. A URI starting
 * with # leaves the target empty, so the link stays in the page, while any other URI gets _blank.
 * The URI is kept in a field, and the setter only updates the page when the value actually
 * changes. Child operations and interface members forward to ContainerControl.
 */
using CyreTro.Os.App;
using System;

namespace CyreTro.Org
{
    public class CoreLink : ContainerControl, ILinkControl
    {
        private string iUri;

        /// <summary>
        /// GetTarget is static, so it can run inside the base constructor arguments before any
        /// instance state exists.
        /// </summary>
        internal CoreLink(IModuleControl aModuleControl, String aUri)
            : base(ControlArgs.ElementWithAttributes(aModuleControl, "a", 
                                                   "href", aUri,
                                                   "target", GetTarget(aUri)
                                                   ))
        {
            iUri = aUri;
        }

        /// <summary>
        /// For example, "#top" yields an empty target and "page.html" yields "_blank"; a null URI
        /// throws NullReferenceException from StartsWith.
        /// </summary>
        private static String GetTarget(string aUri)
        {
            if (aUri.StartsWith("#"))
            {
                return String.Empty;
            }
            return "_blank";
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
        
        public String Uri
        {
            get { return iUri; }
            set
            {
                // An equal URI sends nothing; a different one rewrites href and target together,
                // so the two attributes always agree.
                if (iUri != value)
                {
                    iUri = value;
                    ControlSetAttribute("href", value);
                    ControlSetAttribute("target", GetTarget(value));
                }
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

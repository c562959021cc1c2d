/*
 * A div that holds child controls and reports clicks. Add, Insert, Move, Remove and Clear pass
 * straight to the base container methods. The Vclick event binds a page 'vclick' handler on its
 * first subscriber and unbinds it after its last. OnVclick raises the event only while the control
 * is enabled and visible. The explicit IBasicControl, IControl and IClickableControl members map
 * onto the matching base members.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JButtonContainer : ContainerControl, IContainerControl, IClickableControl
    {
        private EventHandler<EventArgs> iVclick;
        
        public JButtonContainer(IModuleControl aModuleControl)
            : base(ControlArgs.TrivialElement(aModuleControl, "div"))
        {
            // This handler is always registered, but messages arrive only while Vclick has bound
            // the page handler.
            ControlRegisterEventHandler("vclick", OnVclick);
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
        /// The index is passed through unchanged, so its range and its meaning are decided by the
        /// base ControlInsert.
        /// </summary>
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
        /// This gate drops clicks that arrive while the control is disabled or hidden. For example,
        /// a click sent just after Disabled was set to true does not reach subscribers.
        /// </summary>
        private void OnVclick(IDictionary<string, string> aProperties)
        {
            if (iVclick != null && !Disabled && Visible)
            {
                iVclick(this, new EventArgs());
            }
        }

        #region EventingHooks

        public event EventHandler<EventArgs> Vclick
        {
            add
            {
                if (iVclick == null)
                {
                    // Both stopPropagation and return false are used, so a click on this container
                    // does not also reach 'vclick' handlers on its ancestors.
                    ControlEval(string.Format("{0}.on('vclick',function(event) {{ xappforms.tx('{1}', 'vclick',[]); event.stopPropagation(); return false }});", iSelector, Id));
                }
                iVclick += value;
            }
            remove
            {
                iVclick -= value;
                // Unbinding with off('vclick') removes every 'vclick' handler on the element, not
                // only the one bound above.
                if (iVclick == null)
                {
                    ControlEval(string.Format("{0}.off('vclick');", iSelector));
                }
            }
        }

        #endregion EventingHooks

        #region IBasicControl hooks

        /// <summary>
        /// The explicit interface members below only forward to the base implementations, so both
        /// routes share the same state.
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

        #region IClickableControl

        /// <summary>
        /// IClickableControl.Click maps to the base Click event, which is separate from Vclick and
        /// does not go through the Disabled and Visible gate in OnVclick.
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

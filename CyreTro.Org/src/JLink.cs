/*
 * Provides an anchor that holds child controls and reports clicks. The href and target are set
 * from the URI at construction and again whenever Uri changes. GetTarget picks the target: links
 * beginning with '#' get an empty target, every other link gets "_blank". Vclick's client listener
 * is bound on its first subscriber and removed after its last, and OnVclick raises it only when
 * the link is enabled and visible. Clear, Add, Insert, Move and Remove pass straight to the
 * container base.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
	/// <summary>
	/// Represents an anchor element, the purpose of which is to hold content which is
	/// also clickable.
	/// </summary>
	public class JLink : ContainerControl, ILinkControl
	{
        #region Private members
        private EventHandler<EventArgs> iVclick;
        private string iUri;		
		#endregion

        internal JLink(IModuleControl aModuleControl, string aUri)
            : base(ControlArgs.ElementWithAttributes(aModuleControl, "a", "href", aUri, "target", GetTarget(aUri)))
		{
			ControlRegisterEventHandler("vclick", OnVclick);
            ControlEval(string.Format("{0}.preventPropagation('vclick');", iSelector));
            iUri = aUri;
		}

		#region Event handlers
		private void OnVclick(IDictionary<string, string> aProperties)
        {
            // A vclick that arrives while the link is disabled or hidden is ignored.
            if (iVclick != null && !Disabled && Visible)
            {
                iVclick(this, new EventArgs());
            }
            
		}
		#endregion

		#region Public accessors
		public event EventHandler<EventArgs> Vclick
        {
            add
            {
				// The client listener is attached once, for the first subscriber; later ones share
				// it.
				if (iVclick == null)
                {
					ControlEval(string.Format("{0}.on('vclick',function(event) {{ xappforms.tx('{1}', 'vclick',[]); }});", iSelector, this.Id));
                }
                iVclick += value;
            }
			
            remove
            {
                iVclick -= value;
                // After the last handler leaves, .off stops the client posting vclick.
                if (iVclick == null)
                {
					ControlEval(string.Format("{0}.off('vclick');", iSelector));
                }
            }
        }

		private static string GetTarget(string aUri)
		{
			// Example: "#top" gives an empty target and "docs/page.html" gives "_blank"; a null
			// aUri throws here.
			if (aUri.StartsWith("#"))
			{
				return string.Empty;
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

        public string Uri
        {
            get
            {
                return iUri;
            }
            set
            {
				// Assigning the same URI skips both attribute writes.
				if (iUri != value)
				{
					iUri = value;
					ControlSetAttribute("href", value);
					// target is recomputed with href, so switching between "#..." and other links
					// keeps the two attributes in step.
					ControlSetAttribute("target", GetTarget(value));
				}
            }
        }
		#endregion

        #region IBasicControl members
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
        /// This maps the interface's Click to the base class Click event, which is separate from
        /// Vclick.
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

/*
 * Wraps a page anchor element as a container control that holds child controls and links to a URI.
 * Script strings sent through ControlEval keep the page in step with this object. The page listens
 * for vclick only while at least one handler is subscribed, and the handler registered in the
 * constructor receives what it reports. Setting Uri rewrites both href and target.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Org
{
    public class JVisualLink : CyreTro.Os.App.ContainerControl, CyreTro.Os.App.ILinkControl
    {
        /// <summary>
        /// Setting Uri sends its script through this parent, not through this control's own
        /// ControlEval.
        /// </summary>
        private readonly IVisualControl iParent;
        private EventHandler<EventArgs> iVclick;
        /// <summary>
        /// Starts null even though the element is created with href "#", so the first non-null
        /// assignment, "#" included, is always sent to the page.
        /// </summary>
        private string iUri;

        /// <summary>
        /// The element starts with href "#" and the empty target that GetTarget gives for "#".
        /// </summary>
        internal JVisualLink(CyreTro.Os.App.IModuleControl aModuleControl, IVisualControl aParent)
            : base(CyreTro.Os.App.ControlArgs.ElementWithAttributes(aModuleControl, "a", "href", "#", "target", GetTarget("#")))
        {
            iParent = aParent;
            ControlRegisterEventHandler("vclick", OnVclick);
        }

        private void OnVclick(IDictionary<string, string> aProperties)
        {
            // A vclick reported by the page is dropped while the link is disabled or hidden, or
            // when no handler is subscribed.
            if (iVclick != null && !Disabled && Visible) {
                iVclick(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> Vclick
        {
            add
            {
                // Only the first subscriber binds the page-side listener, and later ones share it.
                // Each page vclick is forwarded with this control's Id and an empty argument list.
                if (iVclick == null) {
                    var eval = string.Format("{0}.on('vclick',function(event) {{ xappforms.tx('{1}', 'vclick',[]); }});", iSelector, Id);
                    ControlEval(eval);
                }
                iVclick += value;
            }
            remove {
                iVclick -= value;
                // After the last handler is removed, the page listener is unbound so the page
                // stops sending vclick.
                if (iVclick == null) {
                    var eval = string.Format("{0}.off('vclick');", iSelector);
                    ControlEval(eval);
                }
            }
        }

        private static string GetTarget(string aUri)
        {
            // In-page anchors such as "#top" get an empty target and open in place. Any other
            // value, e.g. "page.html", gives "_blank".
            if (aUri.StartsWith("#")) {
                return string.Empty;
            }
            return "_blank";
        }

        public void Clear()
        {
            ControlClear();
        }

        public void Add(CyreTro.Os.App.IControl aControl)
        {
            ControlAdd(aControl);
        }

        public void Insert(CyreTro.Os.App.IControl aControl, uint aIndex)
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
                // An unchanged value sends nothing. The value is JSON-encoded before it goes into
                // the attr call, and target is recomputed from it.
                if (iUri != value) {
                    iUri = value;
                    iParent.ControlEval(string.Format("{0}.attr('{1}',{2})", iSelector, "href", CyreTro.Os.App.JsonExtensions.EncodeJsonString(value)));
                    iParent.ControlEval(string.Format("{0}.attr('{1}',{2})", iSelector, "target", CyreTro.Os.App.JsonExtensions.EncodeJsonString(GetTarget(value))));
                }
            }
        }

        /// <summary>
        /// These explicit interface members only forward to the base control.
        /// </summary>
        uint CyreTro.Os.App.IBasicControl.FadeIn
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

        uint CyreTro.Os.App.IBasicControl.FadeOut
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

        bool CyreTro.Os.App.IBasicControl.Visible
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

        bool CyreTro.Os.App.IBasicControl.Disabled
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

        void CyreTro.Os.App.IBasicControl.AddClass(string[] aClasses)
        {
            base.AddClass(aClasses);
        }

        void CyreTro.Os.App.IBasicControl.RemoveClass(string[] aClasses)
        {
            base.RemoveClass(aClasses);
        }

        string CyreTro.Os.App.IControl.Id
        {
            get
            {
                return base.Id;
            }
        }

        event EventHandler<EventArgs> CyreTro.Os.App.IClickableControl.Click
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
    }
}

using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Base of every control: creates the browser element from ControlArgs and keeps the
    /// element's class, visibility and disabled state in step with the server.
    /// </summary>
    public abstract class Control : IBasicControl
    {
        /// <summary>
        /// jQuery expression of the element, e.g. "$('#c12')".
        /// </summary>
        protected readonly string iSelector;
        protected readonly IModuleControl iModuleControl;
        protected bool iDisabled;
        private bool iVisible;
        private EventHandler<EventArgs> iClick;

        protected Control(ControlArgs aArgs)
        {
            iModuleControl = aArgs.ModuleControl;
            iSelector = string.Format("$('#{0}')", Id);
            iVisible = true;
            ControlEval(string.Format("{0}.append({1})", XappFormsTabHandler.kPool, aArgs.Expression));
        }

        public string Id
        {
            get { return iModuleControl.Id; }
        }

        /// <summary>
        /// Milliseconds the element takes to fade in or out when Visible changes; 0 shows or
        /// hides it at once.
        /// </summary>
        public uint FadeIn { get; set; }
        public uint FadeOut { get; set; }

        public bool Visible
        {
            get { return iVisible; }
            set
            {
                if (iVisible != value)
                {
                    iVisible = value;
                    uint fade = value ? FadeIn : FadeOut;
                    ControlEval(string.Format("{0}.stop(true,true).{1}({2})", iSelector, value ? "fadeIn" : "fadeOut", fade));
                }
            }
        }

        public bool Disabled
        {
            get { return iDisabled; }
            set
            {
                if (iDisabled != value)
                {
                    iDisabled = value;
                    OnDisabledChanged();
                }
            }
        }

        public void AddClass(params string[] aClasses)
        {
            ControlEval(string.Format("{0}.addClass({1})", iSelector, string.Join(" ", aClasses).EncodeJsonString()));
        }

        public void RemoveClass(params string[] aClasses)
        {
            ControlEval(string.Format("{0}.removeClass({1})", iSelector, string.Join(" ", aClasses).EncodeJsonString()));
        }

        /// <summary>
        /// Removes the element and drops the control's event handlers.
        /// </summary>
        public virtual void Dispose()
        {
            ControlEval(string.Format("{0}.remove()", iSelector));
            iModuleControl.Dispose();
        }

        /// <summary>
        /// Marks the element with the class "disabled".
        /// </summary>
        protected virtual void OnDisabledChanged()
        {
            ControlEval(string.Format("{0}.toggleClass('disabled',{1})", iSelector, iDisabled ? "true" : "false"));
        }

        protected void ControlEval(string aJavascript)
        {
            iModuleControl.Eval(aJavascript);
        }

        protected void ControlRegisterEventHandler(string aEvent, Action<IDictionary<string, string>> aHandler)
        {
            iModuleControl.RegisterEventHandler(aEvent, aHandler);
        }

        protected void ControlRegisterEventHandler(string aEvent, Action aHandler)
        {
            iModuleControl.RegisterEventHandler(aEvent, aProperties => aHandler());
        }

        protected void ControlSetAttribute(string aName, string aValue)
        {
            ControlEval(string.Format("{0}.attr({1},{2})", iSelector, aName.EncodeJsonString(), aValue.EncodeJsonString()));
        }

        protected void ControlSetText(string aText)
        {
            ControlEval(string.Format("{0}.text({1})", iSelector, aText.EncodeJsonString()));
        }

        protected void ControlSetHtml(string aHtml)
        {
            ControlEval(string.Format("{0}.html({1})", iSelector, aHtml.EncodeJsonString()));
        }

        protected void ControlFocus()
        {
            ControlEval(string.Format("{0}.focus()", iSelector));
        }

        /// <summary>
        /// Calls one of the core module's page functions on the element, e.g. on$error('c12').
        /// </summary>
        protected void ControlCoreCall(string aCall)
        {
            ControlEval(string.Format("{0}('{1}')", aCall, Id));
        }

        /// <summary>
        /// The click event of ContainerControl and ClickableControl: the page reports vclicks on
        /// the element only while someone listens.
        /// </summary>
        internal void ClickAdd(EventHandler<EventArgs> aHandler)
        {
            if (iClick == null)
            {
                ControlRegisterEventHandler("click", () =>
                {
                    if (iClick != null)
                    {
                        iClick(this, EventArgs.Empty);
                    }
                });
                ControlEval(string.Format("{0}.on('vclick.click',function(e) {{ xappforms.tx('{1}','click',[]); }})", iSelector, Id));
            }
            iClick += aHandler;
        }

        internal void ClickRemove(EventHandler<EventArgs> aHandler)
        {
            iClick -= aHandler;
            if (iClick == null)
            {
                ControlEval(string.Format("{0}.off('vclick.click')", iSelector));
            }
        }
    }
}

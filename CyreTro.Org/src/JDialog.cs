/*
 * Wraps a client-side dialog plugin on a div whose data attributes come from JDialogOptions, and
 * keeps a server-side open flag in step with it. The constructor decorates the element, registers
 * server handlers for "open" and "close", then binds client events that send those names back
 * through xappforms.tx. OnOpen and OnClose set the flag and raise the public Open and Close
 * events. OpenDialog, CloseDialog and Refresh call the plugin object stored under the element's
 * 'ohj' data, and the interface members forward to the base control.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JDialog : ContainerControl, IContainerControl, IBasicControl, IClickableControl
    {
        private bool isOpen = false;

        public event EventHandler<EventArgs> Open;
        public event EventHandler<EventArgs> Close;

        internal JDialog(IModuleControl aModuleControl, JDialogOptions aOptions)
            : base(ControlArgs.DataElement(
                aModuleControl, "div", new[] {
                "ohj", "ohjdialog",
                    "openbtnselector", aOptions.OpenBtnSelector,
                    "closebtnselector", aOptions.CloseBtnSelector,
                    "modal", aOptions.Modal ? "true" : "false",
                    "position",  aOptions.Position != null ? "#" + aOptions.Position.Id : aOptions.PositionSelector ,
                    "backdropcssclass", aOptions.BackDropCssClass,
                    "parentselector", aOptions.ParentSelector,
                    "anchor",aOptions.Anchor,
                    "blurselector", aOptions.BlurSelector,
                    "delaybackdropclose", aOptions.DelayBackdropClose.ToString(),
                    "openbtnselector", aOptions.OpenBtn != null ? "#" + aOptions.OpenBtn.Id : aOptions.OpenBtnSelector,
                    "autocloseotherdialogs", aOptions.AutoCloseOtherDialogs.ToString().ToLower(),
                    "modalclassname", aOptions.ModalClassName.ToString()
                }))
        {
            // Runs decoratePlugin on the element found by iSelector; OpenDialog, CloseDialog and
            // Refresh later reach the plugin through .data('ohj') on the same element.
            ControlEval(String.Format("{0}.decoratePlugin()", this.iSelector));
            // These names must match the second argument of the xappforms.tx calls bound below,
            // which is how client events are routed to OnOpen and OnClose.
            ControlRegisterEventHandler("open", OnOpen);
            ControlRegisterEventHandler("close", OnClose);

            // The '.{Id}' event namespace ties the binding to this control's Id; the doubled
            // braces are literal braces in String.Format, and the empty array means OnOpen and
            // OnClose get no properties.
            ControlEval(String.Format("{0}.on('open.{1}',function(e) {{ xappforms.tx('{1}', 'open',[]); }});", this.iSelector, this.Id));
            ControlEval(String.Format("{0}.on('close.{1}',function(e) {{ xappforms.tx('{1}', 'close',[]); }});", this.iSelector, this.Id));
        }

        private void OnOpen(IDictionary<string, string> aProperties)
        {
            // The flag is set before the event is raised, so Open subscribers already see IsOpen
            // as true.
            isOpen = true;
            if (this.Open != null)
            {
                this.Open(this, new EventArgs());
            }
        }

        private void OnClose(IDictionary<string, string> aProperties)
        {
            isOpen = false;
            if (this.Close != null)
            {
                this.Close(this, new EventArgs());
            }
        }

        /// <summary>
        /// Sets the flag at once instead of waiting for the client; if the client then reports
        /// 'open', OnOpen sets it again and raises Open.
        /// </summary>
        public void OpenDialog()
        {
            isOpen = true;
            ControlEval(string.Format("{0}.data('ohj').open();", iSelector));
        }

        public void CloseDialog()
        {
            isOpen = false;
            ControlEval(String.Format("{0}.data('ohj').close();", iSelector));
        }

        public void Refresh()
        { 
            ControlEval(String.Format("{0}.data('ohj').refresh();", iSelector));
        }

        /// <summary>
        /// Hides a base member of the same name and returns only the server-side flag, with no
        /// query to the client.
        /// </summary>
        public new bool IsOpen
        {
            get
            {
                return isOpen;
            }
        }

        #region IContainerControl implementation

        /// <summary>
        /// Each container operation forwards to the matching base Control method; 'new' hides the
        /// base members of the same names.
        /// </summary>
        public new void Add(IControl aIControl)
        {
            this.ControlAdd(aIControl);
        }

        public new void Clear()
        {
            this.ControlClear();
        }

        public new void Insert(IControl aControl, uint aIndex)
        {
            this.ControlInsert(aControl, aIndex);
        }

        public new void Move(uint aFrom, uint aTo)
        {
            this.ControlMove(aFrom, aTo);
        }

        public new void Remove(uint aIndex)
        {
            this.ControlRemove(aIndex);
        }

        #endregion

        #region IBasicControl Members

        /// <summary>
        /// The explicit interface members pass straight through to base, so callers using
        /// IBasicControl get the base behaviour and not a hiding member.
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
            AddClass(aClasses);
        }

        void IBasicControl.RemoveClass(string[] aClasses)
        {
            RemoveClass(aClasses);
        }

        #endregion

        #region IControl Members

        string IControl.Id
        {
            get
            {
                return base.Id;
            }
        }

        #endregion

        #region IClickableControl Members

        /// <summary>
        /// Handlers added through IClickableControl are attached to the base Click event.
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

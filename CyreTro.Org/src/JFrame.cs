/*
 * Wraps an iframe element as a container control whose page is set through Url, and relays the
 * page's load and posted messages back as .NET events. The constructor registers handlers for
 * 'message' and 'load' and evaluates script that forwards both through xappforms.tx with the
 * control Id. The window-level listener passes on only messages whose source is this iframe's own
 * content window. OnMessage and OnLoad then raise Message and Load, and the remaining members
 * forward directly to the ContainerControl base.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;

namespace CyreTro.Org
{
	/// <summary>
	/// JFrame control - displays webpages from external locations
    /// Messages posted by the page are sent via the Message event
	/// </summary>
	public class JFrame : ContainerControl, IContainerControl, IBasicControl, IControl, IClickableControl
	{
        public JFrame(IModuleControl aModuleControl)
            : base(ControlArgs.ElementWithAttributes(aModuleControl, "iframe", new string[] { "frameborder", "0" }))
        {
            ControlRegisterEventHandler("message", OnMessage);
            ControlRegisterEventHandler("load", OnLoad);

            // The listener is attached to the whole window, so the source check is what keeps
            // messages from other frames out of this control.
            ControlEval(string.Format("window.addEventListener('message',function(e) {{ if (e.source !== {0}[0].contentWindow) return; xappforms.tx('{1}', 'message',[['message',e.data]]); }},false);", iSelector, Id));

            ControlEval(string.Format("{0}.load(function() {{ xappforms.tx('{1}', 'load',[]); }});", iSelector, Id));
        }

        #region Events

        public class MessageEventArgs : EventArgs
        {
            private readonly string iMessage;

            public MessageEventArgs(string aMessage)
            {
                iMessage = aMessage;
            }

            public string Message { get { return iMessage; } }
        }

        /// <summary>
        /// Event is raised when an external page sends a message to the control
        /// via a window.postMessage call.
        /// </summary>
        public event EventHandler<MessageEventArgs> Message;

        /// <summary>
        /// Event will be raised when the web page has loaded
        /// </summary>
        public event EventHandler<EventArgs> Load;

        #endregion

        #region Properties

        /// <summary>
        /// Write-only. The URL is encoded as a JSON string literal before being placed into the
        /// evaluated script.
        /// </summary>
        public string Url
        {
            set
            {
                ControlEval(string.Format("{0}[0].src = {1}", iSelector, value.EncodeJsonString()));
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

        #endregion

        #region Event Handlers

        private void OnMessage(IDictionary<string, string> aProperties)
        {
            // Falls back to an empty string when the key is missing or empty, so subscribers never
            // receive null.
            string message = string.Empty;

            if (aProperties.ContainsKey("message") && !string.IsNullOrEmpty(aProperties["message"]))
            {
                message = aProperties["message"].ToString();
            }

            if (Message != null)
            {
                Message(this, new MessageEventArgs(message));
            }
        }

        private void OnLoad(IDictionary<string, string> aProperties)
        {
            if (Load != null)
            {
                Load(this, new System.EventArgs());
            }
        }
        #endregion

        #region IBasicControl implementation

        /// <summary>
        /// The explicit interface members from here on forward to the inherited base members of the
        /// same name.
        /// </summary>
        uint IBasicControl.FadeIn
        {
            get { return FadeIn; }
            set { FadeIn = value; }
        }

        uint IBasicControl.FadeOut
        {
            get { return FadeOut; }
            set { FadeOut = value; }
        }

        bool IBasicControl.Visible
        {
            get { return Visible; }
            set { Visible = value; }
        }

        bool IBasicControl.Disabled
        {
            get { return Disabled; }
            set { Disabled = value; }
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
            get { return Id; }
        }

        /// <summary>
        /// Forwards to the base Click event.
        /// </summary>
        event EventHandler<EventArgs> IClickableControl.Click
        {
            add { Click += value; }
            remove { Click -= value; }
        }

        #endregion
    }
}

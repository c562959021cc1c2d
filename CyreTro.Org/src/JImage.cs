/*
 * An img control with load, error and click events. It holds back a new Uri until the first image
 * has loaded. When it is built with a non-empty Uri, it subscribes InitImageLoaded to Loaded and
 * sets iHasInitUri. While that flag is set, the Uri setter only records the value. When the first
 * load arrives, the handler clears the flag, unsubscribes and applies the latest Uri if it
 * changed. Error and Loaded bind page handlers only if the control is not disabled. The error
 * handler hides the image, and the Uri setter shows it again.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JImage : ClickableControl, IObservableImageControl
    {
        private string iUri;
        private string iInitUri;
        /// <summary>
        /// This flag is true only from construction with a non-empty Uri until the first load
        /// message. While it is true, src writes are held back.
        /// </summary>
        private bool iHasInitUri;
        private EventHandler<EventArgs> iError;
        private EventHandler<EventArgs> iLoaded;
        private EventHandler<EventArgs> iVclick;

        internal JImage(IModuleControl aModuleControl, string aUri)
            : base(ControlArgs.ElementWithAttributes(aModuleControl, "img", new string[] { "src", aUri }))
        {
            iUri = aUri;
            if (!string.IsNullOrEmpty(aUri))
            {
                iInitUri = aUri;
                iHasInitUri = true;
                // Subscribing here runs the Loaded add accessor, so it binds the page's load
                // handler, unless the control is already disabled.
                Loaded += new EventHandler<EventArgs>(InitImageLoaded);
            }
            
            ControlRegisterEventHandler("vclick", OnVclick);
            ControlRegisterEventHandler("error", OnError);
            ControlRegisterEventHandler("load", OnLoaded);
        }

        /// <summary>
        /// This constructor leaves out src and registers only the error and load handlers.
        /// </summary>
        internal JImage(IModuleControl aModuleControl)
            : base(ControlArgs.ElementWithAttributes(aModuleControl, "img", new string[0]))
        {
            ControlRegisterEventHandler("error", OnError);
            ControlRegisterEventHandler("load", OnLoaded);
        }

        /// <summary>
        /// Example: the control is built with "a.png", and Uri is set to "b.png" before the load.
        /// iUri becomes "b.png" while src stays "a.png". On load, the flag is cleared first, so the
        /// Uri setter then writes "b.png" to src.
        /// </summary>
        private void InitImageLoaded(object sender, EventArgs e)
        {
            if (iHasInitUri == true)
            {
                iHasInitUri = false;
                // A new delegate built from the same method and target compares equal, so this
                // removes the one added in the constructor.
                Loaded -= new EventHandler<EventArgs>(InitImageLoaded);
                if (iInitUri != iUri)
                {
                    Uri = iUri;
                }
            }
        }

        #region EventingHooks

        public event EventHandler<EventArgs> Vclick
        {
            add
            {
                if (iVclick == null)
                {
                    ControlEval(string.Format("{0}.on('vclick',function(event) {{ xappforms.tx('{1}', 'vclick',[]); }});", iSelector, Id));
                }
                iVclick += value;
            }
            remove
            {
                iVclick -= value;
                if (iVclick == null)
                {
                    ControlEval(string.Format("{0}.off('vclick');", iSelector));
                }
            }
        }

        private void OnVclick(IDictionary<string, string> aProperties)
        {
            // Clicks that arrive while the image is disabled or hidden are dropped.
            if (iVclick != null && !Disabled && Visible)
            {
                iVclick(this, new EventArgs());
            }
        }
        
        #endregion
        
        public string Uri
        {
            get
            {
                return iUri;
            }

            set
            {
                // The image is shown first, because the page error handler hides it with
                // toggle(false). A failed image becomes visible again when Uri is set.
                ControlEval(string.Format("{0}.toggle(true);", iSelector));
                iUri = value;
                // During the first load only iUri changes. InitImageLoaded applies the value
                // afterwards.
                if (!iHasInitUri)
                {
                    ControlSetAttribute("src", value);
                }
                
            }
        }

        #region EventingHooks

        private void OnError()
        {
            if (iError != null)
            {
                iError(this, EventArgs.Empty);
            }
        }

        private void OnLoaded()
        {
            if (iLoaded != null)
            {
                iLoaded(this, EventArgs.Empty);
            }
        }

        #endregion EventingHooks
        
        #region IBasicControl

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

        #region EventingHooks

        public event EventHandler<EventArgs> Error
        {
            add
            {
                // When the control is disabled, the delegate is still added but no page handler is
                // bound, so no error messages arrive until a later subscription happens while it
                // is enabled.
                if (iError == null && !iDisabled)
                {
                    // The image is hidden before the server is told about the error.
                    ControlEval(string.Format("{0}.on('error',function(e) {{ {0}.toggle(false); xappforms.tx('{1}', 'error',[]); }});", iSelector, Id));
                }
                iError += value;
            }
            remove
            {
                iError -= value;
                // Removal has the same disabled check, so a handler bound while the control was
                // enabled stays bound if the last subscriber leaves while it is disabled.
                if (iError == null && !iDisabled)
                { 
                    ControlEval(string.Format("{0}.off('error')", iSelector));
                }
            }
        }
       
        public event EventHandler<EventArgs> Loaded
        {
            add
            {
                if (iLoaded == null && !iDisabled)
                {
                    // The 'load.img' namespace lets off('load.img') remove only this handler,
                    // leaving other load handlers on the element.
                    ControlEval(string.Format("{0}.on('load.img',function(e) {{ xappforms.tx('{1}', 'load',[]); }});", iSelector, Id));
                }
                iLoaded += value;
            }
            remove
            {
                iLoaded -= value;
                if (iLoaded == null && !iDisabled)
                {
                    ControlEval(string.Format("{0}.off('load.img');", iSelector));
                }
            }
        }

        #endregion
        
        public override void Dispose()
        {
            // This removal does nothing if InitImageLoaded already unsubscribed itself or was
            // never added, as with the constructor that takes no Uri.
            Loaded -= new EventHandler<EventArgs>(InitImageLoaded);
            base.Dispose();
        }
    }
}

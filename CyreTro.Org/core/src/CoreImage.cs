/*
 * Wraps an img element that raises Error and Loaded when the page reports the matching events.
 * Handlers for both events are registered at construction. The page is told to start or stop
 * sending each event only when the first subscriber arrives or the last one leaves, and only while
 * the control is not disabled. The element is unselectable, and its mousedown returns false, so
 * the browser's default press action on the image does not run.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class CoreImage : ClickableControl, IObservableImageControl
    {
        private string iUri;
        private EventHandler<EventArgs> iError;
        private EventHandler<EventArgs> iLoaded;

        internal CoreImage(IModuleControl aModuleControl, String aUri)
            : base(ControlArgs.ElementWithAttributes(aModuleControl, "img",
                                                   "unselectable", "on",
                                                   "src", aUri,
                                                   "onmousedown", "return false"))
        {
            iUri = aUri;
            // These registrations route incoming page events to the private handlers; whether the
            // page sends them at all is governed by the event accessors below.
            ControlRegisterEventHandler("error", OnError);
            ControlRegisterEventHandler("load", OnLoaded);
        }

        public String Uri
        {
            get { return iUri; }
            set 
            {
                iUri = value;
                // Unlike CoreLink, this sends src even when the value has not changed.
                ControlSetAttribute("src", value);
            }
        }

        private void OnError()
        {
            // A page event can arrive after all subscribers have gone, so an empty handler list is
            // checked first.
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

        public event EventHandler<EventArgs> Error
        {
            add 
            {
                // Only the change from no handlers to one sends on$error; a second subscriber
                // sends nothing more.
                if (iError == null && !iDisabled)
                {
                    ControlCoreCall("on$error");
                }
                iError += value;
            }
            remove
            {
                // Removing before the check means off$error goes out only once the list is empty;
                // removing from an already empty list sends off$error again.
                iError -= value;
                if (iError == null && !iDisabled)
                {
                    ControlCoreCall("off$error");
                }
            }
        }

        public event EventHandler<EventArgs> Loaded
        {
            add
            {
                // Follows the same first-subscriber rule as Error, using on$load.
                if (iLoaded == null && !iDisabled)
                {
                    ControlCoreCall("on$load");
                }
                iLoaded += value;
            }
            remove
            {
                iLoaded -= value;
                // Follows the same last-subscriber rule as Error, using off$load.
                if (iLoaded == null && !iDisabled)
                {
                    ControlCoreCall("off$load");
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

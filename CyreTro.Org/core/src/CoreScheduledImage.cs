/*
 * Wraps an img element so every src change goes through a shared scheduler, and tracks the URI
 * being loaded so the scheduler hears exactly once when that load ends. The Uri setter queues a
 * callback under the control Id; when the scheduler runs it, the callback ends any previous load
 * and then sets src. The page's load and error events, a later change, or Dispose end the current
 * load through EndLoad.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    /// <summary>
    /// img control whose URI changes wait their turn in an image scheduler. A started load counts
    /// against the scheduler until the page reports it loaded or failed, or a newer URI or Dispose
    /// replaces it.
    /// </summary>
    public class CoreScheduledImage : ClickableControl, IObservableImageControl
    {
        private readonly ICoreImageScheduler iScheduler;
        private string iUri;
        private string iLoadingUri;
        private bool iLoading;

        internal CoreScheduledImage(IModuleControl aModuleControl, ICoreImageScheduler aScheduler, string aUri)
            : base(ControlArgs.ElementWithAttributes(aModuleControl, "img",
                                                   "unselectable", "on",
                                                   "onmousedown", "return false"))
        {
            iScheduler = aScheduler;
            // The handlers are registered and the core calls made before Uri is assigned, so the
            // first scheduled src change already has them in place.
            ControlRegisterEventHandler("load", () => Complete(Loaded));
            ControlRegisterEventHandler("error", () => Complete(Error));
            ControlCoreCall("on$load");
            ControlCoreCall("on$error");
            Uri = aUri;
        }

        public event EventHandler<EventArgs> Loaded;
        public event EventHandler<EventArgs> Error;

        public string Uri
        {
            get { return iUri; }
            set
            {
                iUri = value;
                iScheduler.ScheduleUriChange(Id, () =>
                {
                    // Returns false without touching src when this URI is already loading, and
                    // true only after a new load has started.
                    if (value == iLoadingUri)
                    {
                        return false;
                    }
                    // Must run before iLoadingUri is overwritten, so the previous load is reported
                    // under its own URI and not the new one.
                    EndLoad();
                    iLoadingUri = value;
                    iLoading = true;
                    ControlSetAttribute("src", value);
                    return true;
                });
            }
        }

        private void Complete(EventHandler<EventArgs> aEvent)
        {
            EndLoad();
            if (aEvent != null)
            {
                aEvent(this, EventArgs.Empty);
            }
        }

        private void EndLoad()
        {
            // The flag makes a second call, such as an error followed by Dispose, report nothing.
            if (iLoading)
            {
                iLoading = false;
                iScheduler.HandleLoadComplete(iLoadingUri);
            }
        }

        public override void Dispose()
        {
            iScheduler.CancelUriChange(Id);
            EndLoad();
            base.Dispose();
        }
    }
}

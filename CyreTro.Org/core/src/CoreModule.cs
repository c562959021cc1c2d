using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    /// <summary>
    /// The system module: serves the page runtime from the "http" folder under
    /// AppRoot/cyretro.org and makes the core controls and the tab handler that offers them.
    /// </summary>
    public class CoreModule : Module
    {
        private readonly ResourceFolder iResourceFolder;
        private readonly ITimerFactory iTimerFactory;

        public CoreModule(string aAppRoot, ITimerFactory aTimerFactory)
            : base("cyretro.org")
        {
            var supportedResourceTypes = new Dictionary<string, string>();
            supportedResourceTypes.Add(".css", "text/css");
            supportedResourceTypes.Add(".js", "text/javascript");
            iResourceFolder = new ResourceFolder(supportedResourceTypes, new string[] { aAppRoot, Id, "http" });
            iTimerFactory = aTimerFactory;
        }

        public override IXappResource GetResource(ILri aLri)
        {
            return iResourceFolder.GetResource(aLri);
        }

        /// <summary>
        /// jQuery first; mobileinit.js must come between jQuery and jQuery Mobile, which is loaded
        /// for its virtual mouse events only.
        /// </summary>
        protected override void Initialise(IXappFormsHtmlHandler aHandler)
        {
            aHandler.AddBodyScript("jquery.js");
            aHandler.AddBodyScript("mobileinit.js");
            aHandler.AddBodyScript("jquery.mobile.js");
            aHandler.AddBodyScript("xappforms.js");
        }

        /// <summary>
        /// The handler of one browser tab; its statements go to aSender under aTab and its events
        /// come in through Receive.
        /// </summary>
        public XappFormsTabHandler CreateTabHandler(IXappSender aSender, uint aTab, IWatchableThread aWatchableThread)
        {
            return new CoreTabHandler(this, aSender, aTab, aWatchableThread);
        }

        private class CoreTabHandler : XappFormsTabHandler
        {
            private readonly CoreModule iModule;

            public CoreTabHandler(CoreModule aModule, IXappSender aSender, uint aTab, IWatchableThread aWatchableThread)
                : base(aSender, aTab, aWatchableThread)
            {
                iModule = aModule;
            }

            public override IContainerControl CreateContainer()
            {
                return new CoreContainer(iModule.CreateControl(this));
            }

            public override ILabelControl CreateLabel(string aText)
            {
                return new CoreLabel(iModule.CreateControl(this), aText);
            }

            public override IObservableImageControl CreateImage(string aUri)
            {
                return new CoreImage(iModule.CreateControl(this), aUri);
            }

            public override IButtonControl CreateButton(string aText)
            {
                return new CoreButton(iModule.CreateControl(this), aText);
            }

            public override IImageScheduler CreateImageScheduler()
            {
                return new CoreImageScheduler((aScheduler, aUri) => new CoreScheduledImage(iModule.CreateControl(this), aScheduler, aUri), iModule.iTimerFactory);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using CyreTro.Org;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// An app built from controls. Its modules are initialised here, and its index page loads the
    /// core module's files, then each module's in the order the module registered them, then the
    /// app's own stylesheet. Each tab gets a core tab handler that the app builds its screens on.
    /// </summary>
    public class XappForms : Xapp
    {
        private readonly IXappSender iSender;
        private readonly IXappForms iXapp;
        private readonly string iId;
        private readonly XappManager iManager;
        private readonly ohLog.ILog iLog;
        private readonly Dictionary<string, IXappFormsModule> iModules;
        private readonly ResourceHtml iIndex;

        public XappForms(IXappSender aSender, IXappForms aXapp, string aId, XappManager aManager, ohLog.ILog aLog, string aStyleSheet, IXappFormsModule[] aModules)
        {
            iSender = aSender;
            iXapp = aXapp;
            iId = aId;
            iManager = aManager;
            iLog = aLog;
            iModules = new Dictionary<string, IXappFormsModule>();

            var page = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\">");
            var scripts = new StringBuilder();
            AddFiles(page, scripts, string.Format("/res/module/system/{0}/", Uri.EscapeDataString(aManager.CoreModuleHtmlHandler.ModuleId)), aManager.CoreModuleHtmlHandler);
            foreach (Module module in aModules)
            {
                var html = new XappFormsHtmlHandler(module);
                module.Initialise(html, new XappFormsControlHandler(module));
                iModules.Add(module.Id, module);
                AddFiles(page, scripts, string.Format("/res/module/app/{0}/{1}/", Uri.EscapeDataString(aId), Uri.EscapeDataString(module.Id)), html);
            }
            AddStyleSheet(page, aStyleSheet);
            page.Append("</head><body>").Append(scripts).Append("</body></html>");
            iIndex = new ResourceHtml(page.ToString(), DateTime.UtcNow);
        }

        private static void AddFiles(StringBuilder aHead, StringBuilder aBody, string aRoot, XappFormsHtmlHandler aHtml)
        {
            foreach (string styleSheet in aHtml.StyleSheets)
            {
                AddStyleSheet(aHead, aRoot + styleSheet);
            }
            foreach (string script in aHtml.BodyScripts)
            {
                aBody.AppendFormat("<script type=\"text/javascript\" src=\"{0}{1}\"></script>", aRoot, script);
            }
        }

        private static void AddStyleSheet(StringBuilder aHead, string aUri)
        {
            aHead.AppendFormat("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\">", aUri);
        }

        /// <summary>
        /// The tab handler comes from the core module and sends through the engine; the app's tab
        /// is made on it at once.
        /// </summary>
        public override XappTabHandler CreateTab(uint aTab, string aApp, XappSession aSession, ILri aLri, Framework aFramework)
        {
            var handler = iManager.CoreModule.CreateTabHandler(iSender, aTab, aFramework);
            return new XappFormsTab(aTab, aApp, aSession, handler, iXapp.CreateTab(handler));
        }

        public override IXappResource GetIndex(ILri aLri)
        {
            return iIndex;
        }

        public override IXappResource GetResource(ILri aLri)
        {
            return iXapp.GetResource(aLri);
        }

        public override IXappResource GetModuleResource(string aModuleId, ILri aLri)
        {
            IXappFormsModule module;
            return iModules.TryGetValue(aModuleId, out module) ? module.GetResource(aLri) : null;
        }

        public override bool RequiresUser
        {
            get { return iXapp.RequiresUser; }
        }

        public override void Suspend()
        {
            iXapp.Suspend();
        }

        public override void Resume()
        {
            iXapp.Resume();
        }

        public override void Dispose()
        {
            iXapp.Dispose();
        }

        /// <summary>
        /// A tab of the app: events go to its handler, and going disposes the app's tab.
        /// </summary>
        private class XappFormsTab : XappTabHandler
        {
            private readonly XappFormsTabHandler iHandler;
            private readonly IXappFormsTab iTab;

            public XappFormsTab(uint aId, string aApp, XappSession aSession, XappFormsTabHandler aHandler, IXappFormsTab aTab)
                : base(aId, aApp, aSession)
            {
                iHandler = aHandler;
                iTab = aTab;
            }

            public override void Receive(string aJson)
            {
                iHandler.Receive(aJson);
            }

            public override void Dispose()
            {
                iTab.Dispose();
            }
        }
    }
}

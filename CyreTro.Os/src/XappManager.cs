/*
 * Holds the registered xapps by id, the browser sessions by id and the system modules, starting
 * with a core module built in the constructor. GetResource and GetUnknown resolve HTTP paths
 * segment by segment to system files, module resources, an app's index or files, a
 * browser-detection page, or a login or app redirect. A session must be added before tabs are
 * added to it, received data goes to the owning session, and every session must be removed before
 * Dispose. Suspend and Resume are passed on to each app.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using CyreTro.Http;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using CyreTro.Org;

namespace CyreTro.Os
{
    public class XappManager : IXappManager, IXappHandler, ILoginProvider, ISystemModuleManager, IDisposable
    {
        /// <summary>
        /// Returned when an index.html request has no browser query value. Its script reloads the
        /// same URL with browser=desktop for non-touch screens, mobile for touch screens at most
        /// 1000 by 1000, and tablet otherwise. It also adds a frame flag and keeps any hash.
        /// </summary>
        private const string kBrowserDiscrimination =
            "<!DOCTYPE html><html><head><script>"
                + "var frame = window != window.top;"
                + "var istouch = 'ontouchstart' in window;"
                + "var ismobile = false;"
                + "if (screen.width <= '1000' && screen.height <= '1000') { ismobile = true; }"
                + "var url = window.location.href.split('#')[0];"
                + "url += (url.indexOf('?') < 0) ? '?' : '&';"
                + "if (!istouch) { window.location = url + 'browser=desktop&frame=' + frame + window.location.hash; }"
                + "else if (ismobile) { window.location = url + 'browser=mobile&frame=' + frame + window.location.hash; }"
                + "else { window.location = url + 'browser=tablet&frame=' + frame + window.location.hash; }"
        +"</script></head></html>";

        private readonly Framework iFramework;
        private readonly IXappSender iXappSender;
        /// <summary>
        /// Apps keyed by id; Dictionary.Add makes a duplicate id throw in AddXapp.
        /// </summary>
        private readonly Dictionary<string, Xapp> iXapps;

        // core module system stuff
        private readonly CoreModule iCoreModule;
        private readonly XappFormsHtmlHandler iCoreModuleHtmlHandler;
        private readonly XappFormsControlHandler iCoreModuleControlHandler;

        // for systems modules registration, and for resource handling
        private readonly Dictionary<string, IXappFormsModule> iSystemModules;

        // for system resource handling
        private readonly SystemResourceFolder iSystemResourceFolder;

        // for session related stuffs
        private readonly Dictionary<string, XappSession> iSessions;

        // for helper purposes
        private readonly ResourceHtml iBrowserDiscrimination;
        private ohLog.ILog iLog;

        public XappManager(Framework aFramework, IXappSender aXappSender, ohLog.ILog aLog)
        {
            iFramework = aFramework;
            iXappSender = aXappSender;
            iLog = aLog;
            iXapps = new Dictionary<string, Xapp>();
            var timerFactory = new WatchableThreadTimerFactory(iFramework, new UtcNowTimeSource());
            // The core module is built over AppRoot with a timer factory made from the framework
            // and UTC time. It is then initialised with its own HTML and control handlers and
            // registered under its Id as a system module.
            iCoreModule = new CoreModule(iFramework.AppRoot, timerFactory);
            iCoreModuleHtmlHandler = new XappFormsHtmlHandler(iCoreModule);
            iCoreModuleControlHandler = new XappFormsControlHandler(iCoreModule);
            ((Module)iCoreModule).Initialise(iCoreModuleHtmlHandler, iCoreModuleControlHandler);
            iSystemModules = new Dictionary<string, IXappFormsModule>();
            iSystemModules.Add(((Module)iCoreModule).Id, iCoreModule);
            // System resources are served from the system folder under AppRoot.
            iSystemResourceFolder = new SystemResourceFolder(System.IO.Path.Combine(iFramework.AppRoot, "system"));

            iSessions = new Dictionary<string, XappSession>();
            // The detection page takes the construction time as its timestamp.
            iBrowserDiscrimination = new ResourceHtml(kBrowserDiscrimination, DateTime.Now);
        }

        /// <summary>
        /// An unknown user is ignored. Otherwise the handler is used as an XappTabHandler to log
        /// the user in.
        /// </summary>
        public void Login(IXappTabHandler aHandler, String aUserId)
        {
            var user = iFramework.GetUser(aUserId);
            if (user != null)
            {
                var test = aHandler as XappTabHandler;
                test.Login(user);
            }
        }
        public CoreModule CoreModule
        {
            get
            {
                return iCoreModule;
            }
        }
        public XappFormsHtmlHandler CoreModuleHtmlHandler
        {
            get
            {
                return iCoreModuleHtmlHandler;
            }
        }
        public XappFormsControlHandler CoreModuleControlHandler
        {
            get
            {
                return iCoreModuleControlHandler;
            }
        }
        public void AddXapp(string aId, IXappRaw aXapp)
        {
            var xapp = new XappRaw(iXappSender, aXapp);
            iXapps.Add(aId, xapp);
        }
        public void AddXapp(string aId, IXappForms aXapp, string aStyleSheet, params IXappFormsModule[] aModules)
        {
            var xapp = new XappForms(iXappSender, aXapp, aId, this, iLog, aStyleSheet, aModules);
            iXapps.Add(aId, xapp);
        }
        /// <summary>
        /// Strips the app from every session before disposing it. An unknown id still reaches the
        /// sessions but disposes nothing.
        /// </summary>
        public void RemoveXapp(string aId)
        {
            foreach (var session in iSessions.Values)
            {
                session.RemoveApp(aId);
            }
            if (iXapps.ContainsKey(aId))
            {
                var xapp = iXapps[aId];
                iXapps.Remove(aId);
                xapp.Dispose();
            }
        }
        /// <summary>
        /// Suspend and Resume are passed to each app in turn.
        /// </summary>
        public void Suspend()
        {
            foreach (var xapp in iXapps.Values)
            {
                xapp.Suspend();
            }
        }
        public void Resume()
        {
            foreach (var xapp in iXapps.Values)
            {
                xapp.Resume();
            }
        }
        public void Close()
        {
        }

        // HTTP
        public IXappResource GetUnknown(string aSession, ILri aLri)
        {
            // Redirects only when the path is exactly one segment naming an app. For example, foo
            // gives a redirect to foo, while foo/x or an unknown name gives null.
            if (aLri.Any())
            {
                var sysRootIndex = aLri.First();
                ILri lriIndex = aLri.Pop();

                Xapp xapp;

                if (iXapps.TryGetValue(sysRootIndex, out xapp) && lriIndex.Any() == false)
                {
                    return new ResourceRedirectApp(sysRootIndex);
                }
            }
            return null;
        }
        public IXappResource GetResource(string aSession, ILri aLri)
        {
            if (aLri.Any())
            {
                var sysRootIndex = aLri.First();
                ILri lriIndex = aLri.Pop();

                Xapp xapp;

                // Paths under system always return from here, even when the folder has nothing for
                // them.
                if (sysRootIndex == "system")
                {
                    return iSystemResourceFolder.GetResource(lriIndex);
                }
                else if (sysRootIndex == "module"
                    && lriIndex.Any())
                {
                    // Module paths take two forms: module/system/<moduleId>/... for system modules
                    // and module/app/<appId>/<moduleId>/... for an app's modules. If neither
                    // resolves, control falls through to the app lookup below with module as the
                    // app id.
                    var moduleRootIndex = lriIndex.First();
                    lriIndex = lriIndex.Pop();
                    if (moduleRootIndex == "system")
                    {
                        if (lriIndex.Any())
                        {
                            var moduleIndex = lriIndex.First();
                            lriIndex = lriIndex.Pop();
                            IXappFormsModule module;
                            if (iSystemModules.TryGetValue(moduleIndex, out module))
                            {
                                return module.GetResource(lriIndex);
                            }
                        }
                    }
                    else if (moduleRootIndex == "app" && lriIndex.Any())
                    {
                        var appIndex = lriIndex.First();
                        lriIndex = lriIndex.Pop();
                        if (iXapps.TryGetValue(appIndex, out xapp) && lriIndex.Any())
                        {
                            var moduleIndex = lriIndex.First();
                            lriIndex = lriIndex.Pop();
                            return xapp.GetModuleResource(moduleIndex, lriIndex);
                        }
                    }
                }

                // An app path needs at least one more segment. appId/index.html gets special
                // handling, and any other path goes to the app's own resources.
                if (iXapps.TryGetValue(sysRootIndex, out xapp) && lriIndex.Any())
                {
                    if (lriIndex.First() == "index.html")
                    {
                        // A request without a browser value gets the detection page, whose reload
                        // comes back here with one.
                        var discriminate = aLri["browser"];
                        if (discriminate == null)
                        {
                            return iBrowserDiscrimination;
                        }

                        // The login redirect happens only when the session is known and has no
                        // user; an unknown session goes on to the index.
                        if (xapp.RequiresUser)
                        {
                            XappSession session;
                            if (iSessions.TryGetValue(aSession, out session))
                            {
                                if (session.User == null)
                                {
                                    return new ResourceRedirectLogin(sysRootIndex);
                                }
                            }
                        }
                        return xapp.GetIndex(lriIndex);
                    }
                    return xapp.GetResource(lriIndex);
                }
            }
            return null;
        }

        // XappHttp

        public void AddSession(string aSession)
        {
            // A duplicate session id throws from Dictionary.Add.
            iSessions.Add(aSession, new XappSession(aSession));
        }
        public void RemoveSession(string aSession)
        {
            // An unknown session id throws KeyNotFoundException. The session is removed from the
            // map before it is disposed.
            var session = iSessions[aSession];
            iSessions.Remove(aSession);
            session.Dispose();
        }

        // XappEngine

        public void AddTab(string aSession, uint aTab, ILri aLri, string aApp)
        {
            // An unknown app is skipped silently, but an unknown session throws. The app builds
            // the tab and the session then keeps it.
            Xapp xapp;
            if (iXapps.TryGetValue(aApp, out xapp))
            {
                var session = iSessions[aSession];
                var tab = xapp.CreateTab(aTab, aApp, session, aLri, iFramework);
                session.AddTab(tab);
            }
        }
        public void RemoveTab(string aSession, uint aTab)
        {
            // Both this and Receive throw for an unknown session id; the tab, the data and the
            // remove callback are handled by the session.
            var session = iSessions[aSession];
            session.RemoveTab(aTab);
        }
        public void Receive(string aSession, uint aTab, string aJson, Action aRemoveTab)
        {
            var session = iSessions[aSession];
            session.Receive(aTab, aJson, aRemoveTab);
        }

        public void Dispose()
        {
            // Every session must have been removed first. Otherwise the count is written to the
            // console and NotSupportedException is thrown.
            int count = iSessions.Count;
            if (count > 0)
            {
                Console.WriteLine(count);
                throw new NotSupportedException();
            }
        }
    }
}

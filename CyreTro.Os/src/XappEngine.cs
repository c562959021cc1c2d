using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Keeps the browser tabs: one XappEngineTabHandler each, whose queue the tab polls. Every
    /// tab belongs to the engine's one session. The handler is never called under the engine's
    /// lock, because it runs on the watchable thread, which also sends through this engine.
    /// </summary>
    public class XappEngine : IXappEngine, IXappSender
    {
        private const string kSession = "default";

        private readonly IXappHandler iHandler;
        private readonly object iLock;
        private readonly Dictionary<uint, XappEngineTabHandler> iTabs;
        private uint iLastTab;
        private bool iSuspended;

        public XappEngine(IXappHandler aHandler)
        {
            iHandler = aHandler;
            iLock = new object();
            iTabs = new Dictionary<uint, XappEngineTabHandler>();
        }

        public void Open()
        {
            iHandler.AddSession(kSession);
        }

        /// <summary>
        /// Destroys every tab, then the session.
        /// </summary>
        public void Close()
        {
            List<uint> tabs;
            lock (iLock)
            {
                tabs = iTabs.Keys.ToList();
            }
            foreach (uint tab in tabs)
            {
                HandleRequestDestroy(tab);
            }
            iHandler.RemoveSession(kSession);
        }

        public void Suspend()
        {
            lock (iLock)
            {
                iSuspended = true;
                foreach (var tab in iTabs.Values)
                {
                    tab.Suspend();
                }
            }
        }

        public void Resume()
        {
            lock (iLock)
            {
                iSuspended = false;
                foreach (var tab in iTabs.Values)
                {
                    tab.Resume();
                }
            }
        }

        /// <summary>
        /// A bare app id (no file) is answered by the handler's GetUnknown.
        /// </summary>
        public IXappResource HandleRequestResource(ILri aLri)
        {
            var resource = iHandler.GetResource(kSession, aLri);
            return resource != null ? resource : iHandler.GetUnknown(kSession, aLri);
        }

        public uint HandleRequestCreate(ILri aLri, string aSubscriber)
        {
            uint id;
            lock (iLock)
            {
                id = ++iLastTab;
                var tab = new XappEngineTabHandler(id, TabDied);
                if (iSuspended)
                {
                    tab.Suspend();
                }
                iTabs.Add(id, tab);
            }
            iHandler.AddTab(kSession, id, aLri, aSubscriber);
            return id;
        }

        /// <summary>
        /// The app's tab goes first, so what it sends while going is dropped; then a waiting poll
        /// is woken and answered 404.
        /// </summary>
        public void HandleRequestDestroy(uint aTab)
        {
            XappEngineTabHandler tab;
            lock (iLock)
            {
                if (!iTabs.Remove(aTab, out tab))
                {
                    return;
                }
            }
            iHandler.RemoveTab(kSession, aTab);
            tab.Dispose();
        }

        public bool HandleRequestSend(uint aTab, string aData)
        {
            lock (iLock)
            {
                if (!iTabs.ContainsKey(aTab))
                {
                    return false;
                }
            }
            iHandler.Receive(kSession, aTab, aData, () => HandleRequestDestroy(aTab));
            return true;
        }

        public JsonValue HandleRequestPoll(uint aTab)
        {
            XappEngineTabHandler tab;
            lock (iLock)
            {
                if (!iTabs.TryGetValue(aTab, out tab))
                {
                    return null;
                }
            }
            return tab.Poll();
        }

        /// <summary>
        /// Statements for a tab that is gone are dropped.
        /// </summary>
        public void Send(uint aTab, string aJavascript)
        {
            XappEngineTabHandler tab;
            lock (iLock)
            {
                if (!iTabs.TryGetValue(aTab, out tab))
                {
                    return;
                }
                tab.Send(aJavascript);
            }
        }

        /// <summary>
        /// Called on the tab's timer, under its lock, so the tab is destroyed on another thread.
        /// </summary>
        private void TabDied(uint aTab)
        {
            Task.Run(() => HandleRequestDestroy(aTab));
        }
    }
}

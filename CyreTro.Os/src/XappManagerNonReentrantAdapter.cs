/*
 * Each entry point wraps the matching XappManager call in a delegate and hands it to
 * iThread.Execute, so the manager's code runs on that thread, not the caller's. Calls that return
 * a resource go through Execute<T>, which carries the result back out through a captured local.
 * The engine and manager point at each other: the engine gets this adapter as its handler, and the
 * manager gets the engine as its sender. Suspend, Resume and Close also drive the engine directly,
 * outside the thread.
 */
using System;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Runs every call into the XappManager on the framework's watchable thread, so the manager,
    /// its sessions and the apps' tabs are never entered by two threads at once. It also owns the
    /// engine that the HTTP side talks to, and opens the engine's session.
    /// </summary>
    public class XappManagerNonReentrantAdapter : IXappHandler, IXappManager, IDisposable
    {
        private readonly IWatchableThread iThread;
        private readonly XappEngine iEngine;
        private readonly XappManager iXappManager;

        public XappManagerNonReentrantAdapter(Framework aFramework, ohLog.ILog aLog)
        {
            // The framework itself serves as the watchable thread that every manager call is
            // marshalled onto.
            iThread = aFramework;
            iEngine = new XappEngine(this);
            iXappManager = new XappManager(aFramework, iEngine, aLog);
            // Open comes after the manager is built, so calls the engine routes back through this
            // adapter reach a constructed manager.
            iEngine.Open();
        }

        public IXappEngine Engine
        {
            get { return iEngine; }
        }

        private T Execute<T>(Func<T> aFunc)
        {
            // The captured local is read straight after Execute, so this relies on Execute running
            // the delegate before it returns; otherwise default(T) comes back.
            T result = default(T);
            iThread.Execute(() => result = aFunc());
            return result;
        }

        public IXappResource GetUnknown(string aSession, ILri aLri)
        {
            return Execute(() => iXappManager.GetUnknown(aSession, aLri));
        }

        public IXappResource GetResource(string aSession, ILri aLri)
        {
            return Execute(() => iXappManager.GetResource(aSession, aLri));
        }

        public void AddSession(string aSession)
        {
            iThread.Execute(() => iXappManager.AddSession(aSession));
        }

        public void RemoveSession(string aSession)
        {
            iThread.Execute(() => iXappManager.RemoveSession(aSession));
        }

        public void AddTab(string aSession, uint aTab, ILri aLri, string aApp)
        {
            iThread.Execute(() => iXappManager.AddTab(aSession, aTab, aLri, aApp));
        }

        public void RemoveTab(string aSession, uint aTab)
        {
            iThread.Execute(() => iXappManager.RemoveTab(aSession, aTab));
        }

        public void Receive(string aSession, uint aTab, string aJson, Action aRemoveTab)
        {
            iThread.Execute(() => iXappManager.Receive(aSession, aTab, aJson, aRemoveTab));
        }

        public void AddXapp(string aId, IXappRaw aXapp)
        {
            iThread.Execute(() => iXappManager.AddXapp(aId, aXapp));
        }

        public void AddXapp(string aId, IXappForms aXapp, string aStyleSheet, params IXappFormsModule[] aModules)
        {
            iThread.Execute(() => iXappManager.AddXapp(aId, aXapp, aStyleSheet, aModules));
        }

        public void RemoveXapp(string aId)
        {
            iThread.Execute(() => iXappManager.RemoveXapp(aId));
        }

        public void Suspend()
        {
            // The engine is suspended before the apps, and Resume reverses this, resuming the apps
            // before the engine.
            iEngine.Suspend();
            iThread.Execute(() => iXappManager.Suspend());
        }

        public void Resume()
        {
            iThread.Execute(() => iXappManager.Resume());
            iEngine.Resume();
        }

        /// <summary>
        /// Closes the engine's tabs and session, so the manager has none left when disposed.
        /// </summary>
        public void Close()
        {
            iEngine.Close();
            iThread.Execute(() => iXappManager.Close());
        }

        public void Dispose()
        {
            // The manager's Dispose throws NotSupportedException while any session remains, so
            // Close must run first.
            iThread.Execute(() => iXappManager.Dispose());
        }
    }
}

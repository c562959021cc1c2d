using System;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The apps behind the engine: their resources, sessions and tabs.
    /// </summary>
    public interface IXappHandler
    {
        IXappResource GetUnknown(string aSession, ILri aLri);
        IXappResource GetResource(string aSession, ILri aLri);
        void AddSession(string aSession);
        void RemoveSession(string aSession);
        void AddTab(string aSession, uint aTab, ILri aLri, string aApp);
        void RemoveTab(string aSession, uint aTab);

        /// <summary>
        /// aRemoveTab is called when the session no longer has the tab.
        /// </summary>
        void Receive(string aSession, uint aTab, string aJson, Action aRemoveTab);
    }

    /// <summary>
    /// Where apps register their xapps under their id.
    /// </summary>
    public interface IXappManager
    {
        void AddXapp(string aId, IXappRaw aXapp);
        void AddXapp(string aId, IXappForms aXapp, string aStyleSheet, params IXappFormsModule[] aModules);
        void RemoveXapp(string aId);
    }

    public interface ILoginProvider
    {
        void Login(IXappTabHandler aHandler, string aUserId);
    }

    /// <summary>
    /// Holds the system modules, whose files are served under module/system.
    /// </summary>
    public interface ISystemModuleManager
    {
    }

    public interface IXappTabHandler
    {
    }
}

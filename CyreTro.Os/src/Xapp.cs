using System;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// An app as the XappManager holds it: its pages and files, and its tabs.
    /// </summary>
    public abstract class Xapp : IDisposable
    {
        public abstract XappTabHandler CreateTab(uint aTab, string aApp, XappSession aSession, ILri aLri, Framework aFramework);

        /// <summary>
        /// The app's first page; aLri is "index.html" with the browser's query.
        /// </summary>
        public abstract IXappResource GetIndex(ILri aLri);
        public abstract IXappResource GetResource(ILri aLri);
        public abstract IXappResource GetModuleResource(string aModuleId, ILri aLri);
        public abstract bool RequiresUser { get; }
        public abstract void Suspend();
        public abstract void Resume();
        public abstract void Dispose();
    }
}

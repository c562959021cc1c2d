using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A control's link to its tab: its id, the statements it sends and the browser events it
    /// receives. Dispose drops its event handlers.
    /// </summary>
    public interface IModuleControl : IDisposable
    {
        string Id { get; }
        void Eval(string aJavascript);
        void RegisterEventHandler(string aEvent, Action<IDictionary<string, string>> aHandler);
    }
}

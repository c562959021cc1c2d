using System.Collections.Generic;

using CyreTro.Http;
using CyreTro.Os.App;

namespace CyreTro.Os.Support
{
    /// <summary>
    /// What the host gives the framework: its thread, folders, HTTP server and services.
    /// HttpServer may be null, and then no app has a URI.
    /// </summary>
    public interface ISupport : IWatchableThread
    {
        string DataRoot { get; }
        string AppRoot { get; }
        HttpServer HttpServer { get; }
        IImagingHelper ImagingHelper { get; }
        IWatchableSetting<bool> EnableFolderWatching { get; }
        IHostServices HostServices { get; }
        ohLog.ILog Log { get; }
        void Track(string aId, IDictionary<string, string> aData);
        void Track(string aId, string aKey, string aValue);

        /// <summary>
        /// A framework watchdog named aName saw its server stop answering.
        /// </summary>
        void WatchdogFired(string aName);
    }
}

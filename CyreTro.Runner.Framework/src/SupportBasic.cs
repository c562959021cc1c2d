/*
 * Supplies the standalone runner's support services by delegating them. Folder paths come from the
 * handler and thread calls go to the watchable thread. Tracking and watchdog reports become log
 * lines. The HTTP server is created once, in the constructor, and every read returns that same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyreTro.Http;
using CyreTro.Os.App;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// Support for a desktop runner: the runner's thread and folders, and an HTTP server on the
    /// loopback port aLocatorPort (a free one when 0). It offers no imaging helper, folder-watch
    /// setting or host services, and tracked events go to the log.
    /// </summary>
    public class SupportBasic : ISupportStandalone
    {
        private readonly IWatchableThread iThread;
        private readonly ISupportHandler iHandler;
        private readonly ohLog.ILog iLog;
        private readonly HttpServer iHttpServer;

        public SupportBasic(IWatchableThread aThread, ISupportHandler aHandler, uint aLocatorPort, ohLog.ILog aLog)
        {
            iThread = aThread;
            iHandler = aHandler;
            iLog = aLog;
            iHttpServer = new HttpServer(aLocatorPort);
        }

        public string DataRoot
        {
            get { return iHandler.DataRoot; }
        }

        public string AppRoot
        {
            get { return iHandler.AppRoot; }
        }

        public HttpServer HttpServer
        {
            get { return iHttpServer; }
        }

        /// <summary>
        /// This returns null, as EnableFolderWatching and HostServices below also do, so callers
        /// must handle null from all three.
        /// </summary>
        public IImagingHelper ImagingHelper
        {
            get { return null; }
        }

        public IWatchableSetting<bool> EnableFolderWatching
        {
            get { return null; }
        }

        public IHostServices HostServices
        {
            get { return null; }
        }

        public ohLog.ILog Log
        {
            get { return iLog; }
        }

        public void Track(string aId, IDictionary<string, string> aData)
        {
            // Each pair is formatted as key=value and the pairs are joined by commas, so id Play
            // with pairs codec=x and pos=3 logs "Track Play: codec=x, pos=3". An empty dictionary
            // leaves nothing after the colon.
            iLog.Write("Track {0}: {1}", aId, string.Join(", ", aData.Select(d => d.Key + "=" + d.Value)));
        }

        public void Track(string aId, string aKey, string aValue)
        {
            iLog.Write("Track {0}: {1}={2}", aId, aKey, aValue);
        }

        public void WatchdogFired(string aName)
        {
            iLog.Write("Watchdog {0} fired: its server stopped answering", aName);
        }

        /// <summary>
        /// Assert, Schedule and Execute pass straight to the thread given to the constructor, so
        /// they behave exactly as that thread does.
        /// </summary>
        public void Assert()
        {
            iThread.Assert();
        }

        public void Schedule(Action aAction)
        {
            iThread.Schedule(aAction);
        }

        public void Execute(Action aAction)
        {
            iThread.Execute(aAction);
        }
    }
}

/*
 * Builds a Framework from a support object in a fixed order. It creates the managers first, then
 * the HTTP routing and the xapp engine's handler, then a chain of six topology stages in which
 * each stage is built on the one before it, and finally the folder watcher and app managers.
 */
using System.Linq;

using CyreTro.Http;
using CyreTro.Os.Support;

namespace CyreTro.Os
{
    public partial class Framework
    {
        /// <summary>
        /// Builds every subsystem. The HTTP side is mounted on the support's server before it is
        /// started: the xapp engine's URLs at the root, the watchdog's page beside them and the
        /// diagnostics under /diagnostics. The media server mounts itself on Start.
        /// </summary>
        private Framework(ISupport aSupport)
        {
            iSupport = aSupport;
            ohLog.ILog log = aSupport.Log;

            iHttpRouter = new HttpRouter();
            iMediaNetwork = new MediaNetwork(this);
            // The media server gets the router and a URI builder that goes through the framework's
            // GetUri. It is added to the router only when its own Start is called.
            iMediaHttpServer = new MediaHttpServer(iHttpRouter, aPath => GetUri(aPath.ToArray()));
            iMediaUpnpServer = new MediaUpnpServer(this);
            iEventServer = new EventServer();
            iPropertyManager = new PropertyManager();
            iMediaEndpointManager = new MediaEndpointManager();
            iUpdateManager = new UpdateManager();
            iTestManager = new TestManager();
            iUserManager = new UserManager(this);

            iXappManager = new XappManagerNonReentrantAdapter(this, log);
            iXappHttp = new XappHttp(iXappManager.Engine, kHttpCacheTimeout);
            iDiagnosticsManager = new DiagnosticsManager();
            // The xapp handler and the watchdog's handler further down are both added with a null
            // segment.
            iHttpRouter.Add(null, iXappHttp.HandleRequest);
            iHttpRouter.Add("diagnostics", iDiagnosticsManager.HandleRequest);
            // Without a server from the support, no watchdog is made, iHttpWatchdog stays null and
            // the router is never started here.
            if (iSupport.HttpServer != null)
            {
                iHttpWatchdog = new HttpWatchdog(aPath => GetUri(aPath.ToArray()), WatchdogFired);
                iHttpRouter.Add(null, iHttpWatchdog.HandleRequest);
                // All routes known now are added before the server starts, so the first request
                // already finds them.
                iSupport.HttpServer.Start(iHttpRouter.HandleRequest);
                iHttpWatchdog.Start();
            }

            iTopologyNetwork = new TopologyNetwork(this, log);
            // Each stage takes the previous one, so this order cannot change.
            iTopology1 = new Topology1(iTopologyNetwork, log);
            iTopology2 = new Topology2(iTopology1, log);
            iTopology3 = new Topology3(iTopology2, log);
            iTopology4 = new Topology4(iTopology3, log);
            iTopology5 = new Topology5(iTopology4, log);
            iTopology6 = new Topology6(iTopology5, log);

            iFolderWatcherManager = new FolderWatcherManager();
            // AppManager gets the same non-reentrant xapp manager that the HTTP handler's engine
            // came from.
            iAppManager = new AppManager(this, iXappManager);
        }
    }
}

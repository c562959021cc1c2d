/*
 * Acts as the central hub that owns the media, topology, app, user, folder-watching and xapp
 * services and exposes them through the interfaces it implements, mostly by forwarding each call
 * to one held object. Thread checks, scheduling, paths, tracking and the HTTP server come from the
 * ISupport passed to Create. Device add and remove calls go to the topology network, while rooms
 * and the network view are read from the layered topology objects. Suspend and Resume must
 * alternate on the watchable thread, and Dispose tears the services down in a fixed order that
 * ends with the xapp HTTP layer.
 */
using System;
using System.Collections.Generic;

using ICSharpCode.SharpZipLib.Zip;

using CyreTro.Http;

using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;
using CyreTro.Os.Support;

namespace CyreTro.Os
{
    public partial class Framework : IWatchableThread, IAppManager, IFramework, IDisposable
    {
        private const uint kMaxHttpConnections = 20;
        /// <summary>
        /// Cache lifetime in seconds; 300 seconds is five minutes.
        /// </summary>
        private const uint kHttpCacheTimeout = 300; // seconds

        /// <summary>
        /// Host-provided services: the thread, path, imaging, tracking and HTTP server queries
        /// below all go through this object.
        /// </summary>
        private readonly ISupport iSupport;
        private readonly MediaNetwork iMediaNetwork;
        private readonly MediaHttpServer iMediaHttpServer;
        private readonly MediaUpnpServer iMediaUpnpServer;
        private readonly EventServer iEventServer;
        private readonly PropertyManager iPropertyManager;
        private readonly MediaEndpointManager iMediaEndpointManager;
        private readonly UpdateManager iUpdateManager;
        private readonly TestManager iTestManager;
        private readonly UserManager iUserManager;
        private readonly HttpRouter iHttpRouter;
        /// <summary>
        /// Typed as the non-reentrant adapter. It is also handed out as the IXappHandler, and it is
        /// suspended, resumed, closed and disposed from this class.
        /// </summary>
        private readonly XappManagerNonReentrantAdapter iXappManager;
        private readonly XappHttp iXappHttp;
        private readonly HttpWatchdog iHttpWatchdog;
        private readonly TopologyNetwork iTopologyNetwork;
        /// <summary>
        /// Six topology layers. Rooms are read from layer 6 and the network view from layer 5.
        /// Dispose releases the layers from 6 down to 1 before it disposes the topology network.
        /// </summary>
        private readonly Topology1 iTopology1;
        private readonly Topology2 iTopology2;
        private readonly Topology3 iTopology3;
        private readonly Topology4 iTopology4;
        private readonly Topology5 iTopology5;
        private readonly Topology6 iTopology6;
        /// <summary>
        /// Handles app install, update and delete. Install(IAppFactory) builds a URI on top of the
        /// id this object returns.
        /// </summary>
        private readonly IAppManager iAppManager;
        private readonly IDisposableFolderWatcherManager iFolderWatcherManager;
        private readonly DiagnosticsManager iDiagnosticsManager;

        /// <summary>
        /// Set by Suspend and cleared by Resume; both methods assert on it, so the calls must
        /// alternate.
        /// </summary>
        private bool iSuspended;
        /// <summary>
        /// Makes Dispose run its teardown only once; later calls do nothing.
        /// </summary>
        private bool iDisposed;

        /// <summary>
        /// Returns the framework as IFramework, so callers see only that interface.
        /// </summary>
        public static IFramework Create(ISupport aSupport)
        {
            return new Framework(aSupport);
        }

        private void WatchdogFired()
        {
            iSupport.WatchdogFired("system http");
        }
        /// <summary>
        /// Throws the exception inside an action handed to iSupport.Schedule, so it is raised
        /// wherever that action later runs rather than in the caller.
        /// </summary>
        private void ReportException(Exception aException)
        {
            iSupport.Schedule(() =>
            {
                throw aException;
            });
        }

        #region IFramework members

        public string DataRoot
        {
            get
            {
                return iSupport.DataRoot;
            }
        }
        public string AppRoot
        {
            get
            {
                return iSupport.AppRoot;
            }
        }
        public IXappHandler XappHandler
        {
            get
            {
                return iXappManager;
            }
        }
        /// <summary>
        /// Builds a URI from path segments through the host HTTP server. With no server it returns
        /// an empty string rather than throwing.
        /// </summary>
        internal string GetUri(params string[] aSegments)
        {
            if (iSupport.HttpServer != null)
            {
                return iSupport.HttpServer.GetUri(aSegments);
            }
            return string.Empty;
        }

        public IWatchableUnordered<ITopologyRoom> TopologyRooms
        {
            get
            {
                return iTopology6.Rooms;
            }
        }
        #endregion IFramework members

        #region IMediaServicesCollection members

        internal IMediaEndpointRegistration RegisterMediaEndpoint(IMediaEndpointInfo aMediaEndpointInfo, IMediaEndpoint aMediaEndpoint)
        {
            return iMediaEndpointManager.RegisterMediaEndpoint(aMediaEndpointInfo, aMediaEndpoint);
        }

        #endregion IMediaServicesCollection members

        #region IUserCollection members

        public IWatchable<IUser> GetUser(string aId)
        {
            return iUserManager.GetUser(aId);
        }
        public IWatchableOrdered<IWatchable<IUser>> Users
        {
            get
            {
                return iUserManager;
            }
        }

        #endregion IUserCollection members

        #region IMediaServices members

        internal MediaNetwork MediaNetwork
        {
            get
            {
                return iMediaNetwork;
            }
        }
        internal IImagingHelper ImagingHelper
        {
            get
            {
                return iSupport.ImagingHelper;
            }
        }
        internal MediaHttpServer MediaHttpServer
        {
            get
            {
                return iMediaHttpServer;
            }
        }
        internal MediaUpnpServer MediaUpnpServer
        {
            get
            {
                return iMediaUpnpServer;
            }
        }

        #endregion IMediaServices members

        #region IFolderWatcherService

        public IFolderWatcherManager FolderWatcherManager
        {
            get
            {
                return iFolderWatcherManager;
            }
        }

        #endregion IFolderWatcherService

        #region IHostServicesService members

        public IWatchableSetting<bool> EnableFolderWatching
        {
            get
            {
                return iSupport.EnableFolderWatching;
            }
        }
        public IHostServices HostServices
        {
            get
            {
                return iSupport.HostServices;
            }
        }

        #endregion IHostServicesService members

        #region IServices members

        /// <summary>
        /// Starts only the media HTTP server, and only if one exists; no other service is started
        /// here.
        /// </summary>
        public void Start()
        {
            if (iMediaHttpServer != null)
            {
                iMediaHttpServer.Start();
            }
        }
        /// <summary>
        /// Must run on the watchable thread and only when not already suspended. It stops the
        /// watchdog, if there is one, before it pauses the xapps and the topology network.
        /// </summary>
        public void Suspend()
        {
            Assert();
            Do.Assert(!iSuspended);

            if (iHttpWatchdog != null)
            {
                iHttpWatchdog.Stop();
            }
            iXappManager.Suspend();
            iTopologyNetwork.Suspend();

            iSuspended = true;
        }
        /// <summary>
        /// Requires a prior Suspend. It restarts the topology network before the watchdog and the
        /// xapps, then clears the flag.
        /// </summary>
        public void Resume()
        {
            Assert();
            Do.Assert(iSuspended);

            iTopologyNetwork.Resume();
            if (iHttpWatchdog != null)
            {
                iHttpWatchdog.Start();
            }
            iXappManager.Resume();

            iSuspended = false;
        }

        #endregion IServices members

        /// <summary>
        /// Control-point devices and injector devices both go straight to the topology network; the
        /// overloads differ only in device type.
        /// </summary>
        public void Add(CpDevice aDevice)
        {
            iTopologyNetwork.Add(aDevice);
        }
        public void Remove(CpDevice aDevice)
        {
            iTopologyNetwork.Remove(aDevice);
        }

        public void Add(IInjectorDevice aDevice)
        {
            iTopologyNetwork.Add(aDevice);
        }

        public void Remove(IInjectorDevice aDevice)
        {
            iTopologyNetwork.Remove(aDevice);
        }

        // IAppManager

        public string Install(IAppFactory aAppFactory)
        {
            // For example, an id of "abc" gives GetUri("res", "abc", "index.html"). With no HTTP
            // server the returned URI is empty even though the app was installed.
            var id = iAppManager.Install(aAppFactory);
            string uri = this.GetUri("res", id, "index.html");

            return uri;
        }

        /// <summary>
        /// Both Track overloads forward to the host unchanged.
        /// </summary>
        public void Track(String aId, IDictionary<string, string> aData)
        {
            iSupport.Track(aId, aData);
        }

        public void Track(string aId, string aKey, string aValue)
        {
            iSupport.Track(aId, aKey, aValue);
        }

        /// <summary>
        /// The network view comes from topology layer 5, not from iTopologyNetwork, which receives
        /// the device adds and removes.
        /// </summary>
        public ITopologyNetwork TopologyNetwork
        {
            get
            {
                return iTopology5.Network;
            }
        }
        public string Install(string aZip)
        {
            return iAppManager.Install(aZip);
        }
        public void Update(string aId, string aZip)
        {
            iAppManager.Update(aId, aZip);
        }
        public void Delete(string aId)
        {
            iAppManager.Delete(aId);
        }
        public IWatchableOrdered<IWatchable<IAppInfo>> Apps
        {
            get
            {
                return iAppManager.Apps;
            }
        }

        #region IWatchableThread members

        /// <summary>
        /// The IWatchableThread members delegate to the host, so this object and iSupport share one
        /// watchable thread.
        /// </summary>
        public void Assert()
        {
            iSupport.Assert();
        }
        public void Schedule(Action aAction)
        {
            iSupport.Schedule(aAction);
        }
        public void Execute(Action aAction)
        {
            iSupport.Execute(aAction);
        }

        #endregion IWatchableThread members

        #region IDisposable members

        /// <summary>
        /// Tears down from the app layer downward: apps, folder watchers, topology layers 6 to 1
        /// and the topology network, then the null-checked optional managers, then users and the
        /// watchdog, and last the xapp HTTP layers.
        /// </summary>
        public void Dispose()
        {
            if (!iDisposed)
            {
                // Set before any teardown, so a repeated or re-entrant Dispose call skips the
                // body.
                iDisposed = true;

                Console.WriteLine("lorbeTor: disposing App Manager");
                iAppManager.Dispose();

                Console.WriteLine("lorbeTor: disposing Folder Watcher Manager");
                iFolderWatcherManager.Dispose();

                Console.WriteLine("lorbeTor: disposing Topology Layer 6");
                iTopology6.Dispose();
                Console.WriteLine("lorbeTor: disposing Topology Layer 5");
                iTopology5.Dispose();
                Console.WriteLine("lorbeTor: disposing Topology Layer 4");
                iTopology4.Dispose();
                Console.WriteLine("lorbeTor: disposing Topology Layer 3");
                iTopology3.Dispose();
                Console.WriteLine("lorbeTor: disposing Topology Layer 2");
                iTopology2.Dispose();
                Console.WriteLine("lorbeTor: disposing Topology Layer 1");
                iTopology1.Dispose();
                iTopologyNetwork.Dispose();

                if (iTestManager != null)
                {
                    Console.WriteLine("lorbeTor: disposing TestManager");
                    iTestManager.Dispose();
                }

                if (iUpdateManager != null)
                {
                    Console.WriteLine("lorbeTor: disposing UpdateManager");
                    iUpdateManager.Dispose();
                }

                if (iMediaEndpointManager != null)
                {
                    Console.WriteLine("lorbeTor: disposing MediaEndpointManager");
                    iMediaEndpointManager.Dispose();
                }

                if (iPropertyManager != null)
                {
                    Console.WriteLine("lorbeTor: disposing PropertyManager");
                    iPropertyManager.Dispose();
                }

                if (iEventServer != null)
                {
                    Console.WriteLine("lorbeTor: disposing EventServer");
                    iEventServer.Dispose();
                }

                Console.WriteLine("lorbeTor: disposing User Collection");
                iUserManager.Dispose();

                if (iHttpWatchdog != null)
                {
                    Console.WriteLine("lorbeTor: disposing Http Watchdog");
                    iHttpWatchdog.Dispose();
                }
                // Closing XappHttp makes any new request return an empty task. Its Dispose asserts
                // that Close ran first, so Close must stay ahead of Dispose.
                Console.WriteLine("lorbeTor: closing Xapp Http");
                iXappHttp.Close();
                Console.WriteLine("lorbeTor: closing Xapp Manager");
                iXappManager.Close();

                // The host HTTP server is stopped after the xapp layers are closed but before they
                // are disposed.
                if (iSupport.HttpServer != null)
                {
                    Console.WriteLine("lorbeTor: stopping Http Server");
                    iSupport.HttpServer.Stop();
                }

                Console.WriteLine("lorbeTor: disposing Xapp Http");
                iXappHttp.Dispose();
                Console.WriteLine("lorbeTor: disposing Xapp Manager");
                iXappManager.Dispose();

                Console.WriteLine("lorbeTor: successfully closed");
            }
        }
        #endregion IDisposable members
    }
}

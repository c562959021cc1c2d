/*
 * Builds the app-facing network layer on top of Topology4. It watches the network's device set on
 * the network thread. For each device that offers a content directory service, it creates a
 * ContentDirectoryEndpoint, records it under the device and publishes it in an unordered watchable
 * of media endpoints. When a device goes, its endpoint is looked up, withdrawn from the watchable
 * and disposed. NetworkView gives apps the tag manager, that watchable and the network thread's
 * Assert, Schedule and Execute through ITopologyNetwork. Dispose runs on the network thread: it
 * detaches the watcher first, then disposes every endpoint and the watchable.
 */
using System;
using System.Collections.Generic;

using CyreTro.Os.App;
using ohLog;

namespace CyreTro.Os
{
    /// <summary>
    /// Layer 5: the network as the apps see it: its thread, its tags and an endpoint for each
    /// media server (a device with a content directory).
    /// </summary>
    public class Topology5 : IDisposable
    {
        private readonly Topology4 iTopology4;
        private readonly TopologyNetwork iNetwork;
        private readonly ILog iLog;
        /// <summary>
        /// Holds only devices that have a content directory service, so a removed device with no
        /// entry here is ignored.
        /// </summary>
        private readonly Dictionary<IInjectorDevice, ContentDirectoryEndpoint> iEndpoints;
        /// <summary>
        /// Created on the network thread, so its watchers are told of endpoints on that thread too.
        /// </summary>
        private readonly WatchableUnordered<IProxyMediaEndpoint> iWatchable;
        private readonly UnorderedWatcher<IInjectorDevice> iWatcher;
        private readonly NetworkView iNetworkView;

        public Topology5(Topology4 aTopology4, ILog aLog)
        {
            iTopology4 = aTopology4;
            iNetwork = aTopology4.TopologyNetwork;
            iLog = aLog;
            iEndpoints = new Dictionary<IInjectorDevice, ContentDirectoryEndpoint>();
            iWatchable = new WatchableUnordered<IProxyMediaEndpoint>(iNetwork.Thread);
            iNetworkView = new NetworkView(iNetwork, iWatchable);
            iWatcher = new UnorderedWatcher<IInjectorDevice>(Added, Removed);
            // Attached on the network thread, where the device set lives; AddWatcher replays the
            // devices already present through Added before later changes arrive.
            iNetwork.Thread.Execute(() => iNetwork.Devices.AddWatcher(iWatcher));
        }

        public ITopologyNetwork Network
        {
            get { return iNetworkView; }
        }

        /// <summary>
        /// Passes Topology4's rooms through so Topology6 can build its rooms on them.
        /// </summary>
        internal IWatchableUnordered<Topology4Room> Rooms
        {
            get { return iTopology4.Rooms; }
        }

        private void Added(IInjectorDevice aItem)
        {
            var service = aItem.Service<IDeviceContentDirectory>();
            if (service != null)
            {
                iLog.Write("Topology5: media server {0}", service.Name);
                // The endpoint shares the network's thread and tag manager and is identified by
                // the device's Udn.
                var endpoint = new ContentDirectoryEndpoint(iNetwork.Thread, iNetwork.TagManager, aItem.Udn, service);
                // Dictionary.Add throws if the same device is added twice without a removal in
                // between.
                iEndpoints.Add(aItem, endpoint);
                iWatchable.Add(endpoint);
            }
        }

        private void Removed(IInjectorDevice aItem)
        {
            ContentDirectoryEndpoint endpoint;
            // TryGetValue because devices without a content directory never got an entry.
            if (iEndpoints.TryGetValue(aItem, out endpoint))
            {
                iEndpoints.Remove(aItem);
                // Withdrawn before it is disposed, so watchers are told of the removal while the
                // endpoint is still whole.
                iWatchable.Remove(endpoint);
                endpoint.Dispose();
            }
        }

        public void Dispose()
        {
            iNetwork.Thread.Execute(() =>
            {
                // Removing the watcher first means no Added or Removed call can arrive while the
                // endpoints are being disposed.
                iNetwork.Devices.RemoveWatcher(iWatcher);
                foreach (var endpoint in iEndpoints.Values)
                {
                    endpoint.Dispose();
                }
                iEndpoints.Clear();
                iWatchable.Dispose();
            });
        }

        /// <summary>
        /// Adapts the network and the endpoint watchable to ITopologyNetwork; every thread call
        /// goes to the network's own thread.
        /// </summary>
        private class NetworkView : ITopologyNetwork
        {
            private readonly TopologyNetwork iNetwork;
            private readonly IWatchableUnordered<IProxyMediaEndpoint> iMediaEndpoints;

            public NetworkView(TopologyNetwork aNetwork, IWatchableUnordered<IProxyMediaEndpoint> aMediaEndpoints)
            {
                iNetwork = aNetwork;
                iMediaEndpoints = aMediaEndpoints;
            }

            public ITagManager TagManager
            {
                get { return iNetwork.TagManager; }
            }

            public IWatchableUnordered<IProxyMediaEndpoint> MediaEndpoints
            {
                get { return iMediaEndpoints; }
            }

            public void Assert()
            {
                iNetwork.Thread.Assert();
            }

            public void Schedule(Action aAction)
            {
                iNetwork.Thread.Schedule(aAction);
            }

            public void Execute(Action aAction)
            {
                iNetwork.Thread.Execute(aAction);
            }
        }
    }
}

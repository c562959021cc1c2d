/*
 * Builds the second layer by pairing each Topology1 product with the services its device offers
 * and with a sender. It watches two collections. Topology1's products are each wrapped in a
 * Topology2Group. The network's devices that have a sender service are kept in a list. A new group
 * gets its sender when it is created, and whenever the sender list changes every group is given
 * the first sender whose room equals its product's room. Groups are published in an unordered
 * watchable and disposed when their product goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyreTro.Os.App;
using ohLog;

namespace CyreTro.Os
{
    /// <summary>
    /// Layer 2: each product with its services, and the sender of its room. Senders are devices
    /// of their own; one belongs to the product of the room it names.
    /// </summary>
    public class Topology2 : IDisposable
    {
        private readonly Topology1 iTopology1;
        private readonly TopologyNetwork iNetwork;
        private readonly Dictionary<Topology1Product, Topology2Group> iGroups;
        /// <summary>
        /// Kept in the order senders were found, so when two senders name one room, the earlier one
        /// wins.
        /// </summary>
        private readonly List<TopologySender> iSenders;
        private readonly WatchableUnordered<Topology2Group> iWatchable;
        private readonly UnorderedWatcher<Topology1Product> iWatcher;
        private readonly UnorderedWatcher<IInjectorDevice> iSenderWatcher;

        public Topology2(Topology1 aTopology1, ILog aLog)
        {
            iTopology1 = aTopology1;
            iNetwork = aTopology1.TopologyNetwork;
            iGroups = new Dictionary<Topology1Product, Topology2Group>();
            iSenders = new List<TopologySender>();
            iWatchable = new WatchableUnordered<Topology2Group>(iNetwork.Thread);
            iWatcher = new UnorderedWatcher<Topology1Product>(Added, Removed);
            iSenderWatcher = new UnorderedWatcher<IInjectorDevice>(SenderAdded, SenderRemoved);
            iNetwork.Thread.Execute(() =>
            {
                iTopology1.Products.AddWatcher(iWatcher);
                iNetwork.Devices.AddWatcher(iSenderWatcher);
            });
        }

        internal TopologyNetwork TopologyNetwork
        {
            get { return iNetwork; }
        }

        internal IWatchableUnordered<Topology2Group> Groups
        {
            get { return iWatchable; }
        }

        private void Added(Topology1Product aItem)
        {
            var group = new Topology2Group(iNetwork, aItem);
            iGroups.Add(aItem, group);
            // The sender is set before the group is published, so watchers see the group with its
            // sender already in place.
            group.SetSender(iSenders.FirstOrDefault(s => s.Room == aItem.Room));
            iWatchable.Add(group);
        }

        private void Removed(Topology1Product aItem)
        {
            var group = iGroups[aItem];
            iGroups.Remove(aItem);
            iWatchable.Remove(group);
            group.Dispose();
        }

        private void SenderAdded(IInjectorDevice aItem)
        {
            var service = aItem.Service<IDeviceSender>();
            if (service != null)
            {
                iSenders.Add(new TopologySender(aItem, service));
                SendersChanged();
            }
        }

        private void SenderRemoved(IInjectorDevice aItem)
        {
            // RemoveAll returns how many senders matched; groups are reassigned only when one was
            // actually removed.
            if (iSenders.RemoveAll(s => s.Device == aItem) > 0)
            {
                SendersChanged();
            }
        }

        private void SendersChanged()
        {
            foreach (var group in iGroups.Values)
            {
                // A group whose room has no sender gets null.
                group.SetSender(iSenders.FirstOrDefault(s => s.Room == group.Product.Room));
            }
        }

        public void Dispose()
        {
            iNetwork.Thread.Execute(() =>
            {
                // Both watchers are removed before the groups are disposed, so no callback reaches
                // a disposed group.
                iNetwork.Devices.RemoveWatcher(iSenderWatcher);
                iTopology1.Products.RemoveWatcher(iWatcher);
                foreach (var group in iGroups.Values)
                {
                    group.Dispose();
                }
                iGroups.Clear();
                iWatchable.Dispose();
            });
        }
    }

    internal class Topology2Group : IDisposable
    {
        private readonly Watchable<ITopologySender> iSender;

        public Topology2Group(TopologyNetwork aNetwork, Topology1Product aProduct)
        {
            var thread = aNetwork.Thread;
            var device = aProduct.Device;
            Product = aProduct;
            iSender = new Watchable<ITopologySender>(thread, "Sender", null);
            // Each service is looked up once; a device without a service leaves the matching
            // property null, so users must check before use.
            var volume = device.Service<IDeviceVolume>();
            var info = device.Service<IDeviceInfo>();
            var time = device.Service<IDeviceTime>();
            var playlist = device.Service<IDevicePlaylist>();
            var radio = device.Service<IDeviceRadio>();
            var receiver = device.Service<IDeviceReceiver>();
            var credentials = device.Service<IDeviceCredentials>();
            Volume = (volume == null) ? null : new TopologyVolume(thread, volume);
            Info = (info == null) ? null : new TopologyInfo(thread, aNetwork.TagManager, info);
            Time = (time == null) ? null : new TopologyTime(thread, time);
            Playlist = (playlist == null) ? null : new TopologyPlaylist(thread, aNetwork.TagManager, playlist);
            Radio = (radio == null) ? null : new TopologyRadio(thread, aNetwork.TagManager, radio);
            Receiver = (receiver == null) ? null : new TopologyReceiver(thread, receiver);
            Credentials = (credentials == null) ? null : new TopologyCredentials(thread, credentials);
        }

        public Topology1Product Product { get; private set; }
        public TopologyVolume Volume { get; private set; }
        public TopologyInfo Info { get; private set; }
        public TopologyTime Time { get; private set; }
        public TopologyPlaylist Playlist { get; private set; }
        public TopologyRadio Radio { get; private set; }
        public TopologyReceiver Receiver { get; private set; }
        public TopologyCredentials Credentials { get; private set; }

        public IWatchable<ITopologySender> Sender
        {
            get { return iSender; }
        }

        public void SetSender(ITopologySender aSender)
        {
            DeviceWatcher.Set(iSender, aSender);
        }

        public void Dispose()
        {
            // Services the device lacked are null and skipped; the sender watchable is disposed
            // last.
            foreach (var service in new IDisposable[] { Volume, Info, Time, Playlist, Radio, Receiver, Credentials })
            {
                if (service != null)
                {
                    service.Dispose();
                }
            }
            iSender.Dispose();
        }
    }
}

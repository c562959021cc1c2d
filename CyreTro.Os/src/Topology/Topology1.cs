/*
 * Builds the first topology layer by watching every device on the network and keeping those that
 * expose a product service. Each such device becomes a Topology1Product, stored by device in a
 * dictionary and published in an unordered watchable. When the device goes, its product is removed
 * and disposed. A product mirrors standby, sources and the current source into watchables, which
 * it refreshes whenever its device watcher fires. The constructor's registration and Dispose run
 * on the network thread, and the products' watchables belong to that thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyreTro.Os.App;
using ohLog;

namespace CyreTro.Os
{
    /// <summary>
    /// Layer 1: the products, that is the devices with a product service, with their standby
    /// state and sources on the network's thread.
    /// </summary>
    public class Topology1 : IDisposable
    {
        private readonly TopologyNetwork iNetwork;
        private readonly ILog iLog;
        /// <summary>
        /// Keyed by device so Removed can find the product; devices without a product service never
        /// appear.
        /// </summary>
        private readonly Dictionary<IInjectorDevice, Topology1Product> iProducts;
        private readonly WatchableUnordered<Topology1Product> iWatchable;
        private readonly UnorderedWatcher<IInjectorDevice> iWatcher;

        public Topology1(TopologyNetwork aNetwork, ILog aLog)
        {
            iNetwork = aNetwork;
            iLog = aLog;
            iProducts = new Dictionary<IInjectorDevice, Topology1Product>();
            iWatchable = new WatchableUnordered<Topology1Product>(aNetwork.Thread);
            iWatcher = new UnorderedWatcher<IInjectorDevice>(Added, Removed);
            iNetwork.Thread.Execute(() => iNetwork.Devices.AddWatcher(iWatcher));
        }

        internal TopologyNetwork TopologyNetwork
        {
            get { return iNetwork; }
        }

        internal IWatchableUnordered<Topology1Product> Products
        {
            get { return iWatchable; }
        }

        private void Added(IInjectorDevice aItem)
        {
            var service = aItem.Service<IDeviceProduct>();
            // Devices without a product service are ignored here, and so Removed finds nothing for
            // them.
            if (service != null)
            {
                var product = new Topology1Product(iNetwork.Thread, aItem, service);
                iLog.Write("Topology1: product {0} in {1}", product.Name, product.Room);
                // Dictionary.Add throws if the same device is added twice.
                iProducts.Add(aItem, product);
                iWatchable.Add(product);
            }
        }

        private void Removed(IInjectorDevice aItem)
        {
            Topology1Product product;
            if (iProducts.TryGetValue(aItem, out product))
            {
                // Removed from the map and the watchable before disposal, so watchers learn of the
                // removal while the product's watchables are still alive.
                iProducts.Remove(aItem);
                iWatchable.Remove(product);
                product.Dispose();
            }
        }

        public void Dispose()
        {
            iNetwork.Thread.Execute(() =>
            {
                // The watcher is removed first, so no device callback touches products being torn
                // down.
                iNetwork.Devices.RemoveWatcher(iWatcher);
                foreach (var product in iProducts.Values)
                {
                    product.Dispose();
                }
                iProducts.Clear();
                iWatchable.Dispose();
            });
        }
    }

    internal class Topology1Product : ITopologyRegistration, IDisposable
    {
        private readonly IDeviceProduct iService;
        private readonly Watchable<bool> iStandby;
        private readonly Watchable<IEnumerable<ITopologySource>> iSources;
        private readonly Watchable<ITopologySource> iSource;
        private readonly DeviceWatcher iWatcher;
        /// <summary>
        /// The last source list taken from the device, used to detect changes; null until the first
        /// Refresh.
        /// </summary>
        private IList<DeviceSource> iDeviceSources;

        public Topology1Product(IWatchableThread aThread, IInjectorDevice aDevice, IDeviceProduct aService)
        {
            Device = aDevice;
            iService = aService;
            // Standby starts from the service's current value; sources start empty and the current
            // source starts null until Refresh fills them.
            iStandby = new Watchable<bool>(aThread, "Standby", aService.Standby);
            iSources = new Watchable<IEnumerable<ITopologySource>>(aThread, "Sources", new ITopologySource[0]);
            iSource = new Watchable<ITopologySource>(aThread, "Source", null);
            // The watcher is given Refresh as its callback for changes on the service.
            iWatcher = new DeviceWatcher(aThread, aService, Refresh);
        }

        public IInjectorDevice Device { get; private set; }
        public string Name { get { return iService.Name; } }
        public string ProductId { get { return iService.ProductId; } }
        public string ManufacturerName { get { return iService.ManufacturerName; } }
        public string ModelName { get { return iService.ModelName; } }
        public string ProductImageUri { get { return iService.ProductImageUri; } }
        public string Room { get { return iService.Room; } }
        public IWatchable<bool> Standby { get { return iStandby; } }
        public IWatchable<IEnumerable<ITopologySource>> Sources { get { return iSources; } }
        public IWatchable<ITopologySource> Source { get { return iSource; } }

        public void SetStandby(bool aValue)
        {
            iService.SetStandby(aValue);
        }

        private void Refresh()
        {
            DeviceWatcher.Set(iStandby, iService.Standby);
            var sources = iService.Sources;
            // The list is rebuilt only on first use or when the count, or a source's name, type or
            // visibility, differs. A rename of one source rebuilds all of them, and an unchanged
            // list raises no update.
            if (iDeviceSources == null || !sources.SequenceEqual(iDeviceSources, new SourceComparer()))
            {
                iDeviceSources = sources;
                // Each TopologySource records its position, and that position is the index Select
                // later sends to the device.
                iSources.Update(sources.Select((s, i) => (ITopologySource)new TopologySource(iService, (uint)i, s)).ToArray());
            }
            var index = (int)iService.SourceIndex;
            // ElementAtOrDefault gives null for an index past the end, such as index 5 with three
            // sources, so Source becomes null instead of throwing.
            DeviceWatcher.Set(iSource, iSources.Value.ElementAtOrDefault(index));
        }

        public void Dispose()
        {
            iWatcher.Dispose();
            iStandby.Dispose();
            iSources.Dispose();
            iSource.Dispose();
        }

        /// <summary>
        /// Compares only name, type and visibility; hashing on the name alone stays consistent,
        /// since equal sources share a name.
        /// </summary>
        private class SourceComparer : IEqualityComparer<DeviceSource>
        {
            public bool Equals(DeviceSource aX, DeviceSource aY)
            {
                return aX.Name == aY.Name && aX.Type == aY.Type && aX.Visible == aY.Visible;
            }

            public int GetHashCode(DeviceSource aSource)
            {
                return aSource.Name.GetHashCode();
            }
        }
    }

    internal class TopologySource : ITopologySource
    {
        private readonly IDeviceProduct iService;

        public TopologySource(IDeviceProduct aService, uint aIndex, DeviceSource aSource)
        {
            iService = aService;
            Index = aIndex;
            Name = aSource.Name;
            Type = aSource.Type;
            Visible = aSource.Visible;
        }

        public uint Index { get; private set; }
        public string Name { get; private set; }
        public string Type { get; private set; }
        public bool Visible { get; private set; }

        /// <summary>
        /// Asks the device to switch; Source changes only when Refresh later reads the new index
        /// back.
        /// </summary>
        public void Select()
        {
            iService.SetSourceIndex(Index);
        }
    }
}

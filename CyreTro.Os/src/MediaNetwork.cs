/*
 * Builds one Subnet for each IPv4 address of each adapter that is up, once, in the constructor. It
 * publishes them as a watchable list and makes the first one the adapter, or null when there is
 * none. Each Subnet serves as both a list entry and an adapter. It reports Selected by comparing
 * itself with the current adapter. Select calls back to the owning network, which updates the
 * adapter and then republishes the same list so watchers read Selected again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The IPv4 subnets of the machine's network adapters that are up, and the one chosen for
    /// media; the first is chosen at start. Select is called on the watchable thread.
    /// </summary>
    public class MediaNetwork : IMediaNetwork
    {
        private readonly Watchable<IEnumerable<ISubnet>> iSubnets;
        private readonly Watchable<IAdapter> iAdapter;

        public MediaNetwork(IWatchableThread aThread)
        {
            var subnets = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses
                    .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Select(a => new Subnet(this, string.Format("{0}/{1} ({2})", a.Address, a.PrefixLength, n.Name))))
                .ToList();
            iSubnets = new Watchable<IEnumerable<ISubnet>>(aThread, "subnets", subnets);
            iAdapter = new Watchable<IAdapter>(aThread, "adapter", subnets.FirstOrDefault());
        }

        public IWatchable<IEnumerable<ISubnet>> Subnets
        {
            get { return iSubnets; }
        }

        public IWatchable<IAdapter> Adapter
        {
            get { return iAdapter; }
        }

        private void Select(Subnet aSubnet)
        {
            iAdapter.Update(aSubnet);
            iSubnets.Update(iSubnets.Value);
        }

        /// <summary>
        /// A subnet, and the machine's adapter on it.
        /// </summary>
        private class Subnet : ISubnet, IAdapter
        {
            private readonly MediaNetwork iNetwork;
            private readonly string iName;

            public Subnet(MediaNetwork aNetwork, string aName)
            {
                iNetwork = aNetwork;
                iName = aName;
            }

            public string Name
            {
                get { return iName; }
            }

            public bool Selected
            {
                // This is reference equality: a Subnet counts as selected only while it is the
                // exact object the adapter watchable holds.
                get { return iNetwork.iAdapter.Value == this; }
            }

            public void Select()
            {
                iNetwork.Select(this);
            }
        }
    }
}

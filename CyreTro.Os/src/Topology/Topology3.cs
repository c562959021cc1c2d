/*
 * Builds the third layer by wrapping each Topology2 group in a Topology3Group that adds whom it
 * listens to and who listens to it. Each group binds to its product's current source and its
 * sender, and also to its receiver's transport state and URI when it has a receiver. Any of these
 * changes calls Evaluate, which recomputes every group's ListeningTo and then every group's
 * Listeners from scratch. Listeners are derived from the ListeningTo values just set, so the two
 * passes must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyreTro.Os.App;
using ohLog;

namespace CyreTro.Os
{
    /// <summary>
    /// Layer 3: who listens to whom. A group listens to another while its current source is its
    /// receiver, the receiver is not stopped, and it plays the other group's sender.
    /// </summary>
    public class Topology3 : IDisposable
    {
        private readonly Topology2 iTopology2;
        private readonly TopologyNetwork iNetwork;
        private readonly Dictionary<Topology2Group, Topology3Group> iGroups;
        private readonly WatchableUnordered<Topology3Group> iWatchable;
        private readonly UnorderedWatcher<Topology2Group> iWatcher;

        public Topology3(Topology2 aTopology2, ILog aLog)
        {
            iTopology2 = aTopology2;
            iNetwork = aTopology2.TopologyNetwork;
            iGroups = new Dictionary<Topology2Group, Topology3Group>();
            iWatchable = new WatchableUnordered<Topology3Group>(iNetwork.Thread);
            iWatcher = new UnorderedWatcher<Topology2Group>(Added, Removed);
            iNetwork.Thread.Execute(() => iTopology2.Groups.AddWatcher(iWatcher));
        }

        internal TopologyNetwork TopologyNetwork
        {
            get { return iNetwork; }
        }

        internal IWatchableUnordered<Topology3Group> Groups
        {
            get { return iWatchable; }
        }

        private void Added(Topology2Group aItem)
        {
            var group = new Topology3Group(iNetwork.Thread, aItem, Evaluate);
            iGroups.Add(aItem, group);
            // Evaluated before publishing, so the new group appears with its relations filled in,
            // and groups that now play its sender are updated too.
            Evaluate();
            iWatchable.Add(group);
        }

        private void Removed(Topology2Group aItem)
        {
            var group = iGroups[aItem];
            iGroups.Remove(aItem);
            iWatchable.Remove(group);
            group.Dispose();
            // Evaluated after removal, so groups that listened to the removed group fall back to
            // null.
            Evaluate();
        }

        private void Evaluate()
        {
            var groups = iGroups.Values.ToArray();
            foreach (var group in groups)
            {
                // When several groups match, the first in dictionary order wins; a group is never
                // its own source.
                group.SetListeningTo(groups.FirstOrDefault(g => g != group && group.Plays(g)));
            }
            foreach (var group in groups)
            {
                // Example: if A and B both listen to C, C's listeners become A and B in array
                // order, and A's and B's listeners are empty.
                group.SetListeners(groups.Where(g => g.ListeningTo.Value == group).ToArray());
            }
        }

        public void Dispose()
        {
            iNetwork.Thread.Execute(() =>
            {
                iTopology2.Groups.RemoveWatcher(iWatcher);
                foreach (var group in iGroups.Values)
                {
                    group.Dispose();
                }
                iGroups.Clear();
                iWatchable.Dispose();
            });
        }
    }

    internal class Topology3Group : ITopologyGroup, IDisposable
    {
        private readonly Topology2Group iGroup;
        private readonly Watchable<ITopologyGroup> iListeningTo;
        private readonly Watchable<IEnumerable<ITopologyGroup>> iListeners;
        private readonly List<IDisposable> iBindings;
        /// <summary>
        /// False while the bindings are created, so any callback a binding makes during
        /// construction does not call Evaluate before the group is in the dictionary.
        /// </summary>
        private bool iReady;

        public Topology3Group(IWatchableThread aThread, Topology2Group aGroup, Action aChanged)
        {
            iGroup = aGroup;
            iListeningTo = new Watchable<ITopologyGroup>(aThread, "ListeningTo", null);
            iListeners = new Watchable<IEnumerable<ITopologyGroup>>(aThread, "Listeners", new ITopologyGroup[0]);
            Action changed = () =>
            {
                if (iReady)
                {
                    aChanged();
                }
            };
            iBindings = new List<IDisposable>
            {
                new Binding<ITopologySource>(aGroup.Product.Source, s => changed()),
                new Binding<ITopologySender>(aGroup.Sender, s => changed())
            };
            if (aGroup.Receiver != null)
            {
                // Transport state and URI are watched only when the group has a receiver.
                iBindings.Add(new Binding<string>(aGroup.Receiver.TransportState, s => changed()));
                iBindings.Add(new Binding<string>(aGroup.Receiver.Uri, s => changed()));
            }
            iReady = true;
        }

        /// <summary>
        /// Whether this group's receiver plays aGroup's sender.
        /// </summary>
        public bool Plays(Topology3Group aGroup)
        {
            var receiver = iGroup.Receiver;
            var source = Source.Value;
            var sender = aGroup.Sender.Value;
            // Example: a current source of type "Receiver", a transport state of "Playing" and a
            // receiver URI equal to the other group's sender URI give true; an empty receiver URI
            // never matches.
            return receiver != null && source != null && source.Type == "Receiver" && sender != null
                && receiver.TransportState.Value != "Stopped" && !string.IsNullOrEmpty(receiver.Uri.Value) && receiver.Uri.Value == sender.Uri;
        }

        public void SetListeningTo(ITopologyGroup aGroup)
        {
            DeviceWatcher.Set(iListeningTo, aGroup);
        }

        public void SetListeners(ITopologyGroup[] aGroups)
        {
            // Updated only when the sequence differs, so an unchanged list raises no notification.
            if (!aGroups.SequenceEqual(iListeners.Value))
            {
                iListeners.Update(aGroups);
            }
        }

        /// <summary>
        /// The members below pass through to the layer-2 group and its product.
        /// </summary>
        public ITopologyRegistration Registration { get { return iGroup.Product; } }
        public IWatchable<bool> Standby { get { return iGroup.Product.Standby; } }
        public void SetStandby(bool aValue) { iGroup.Product.SetStandby(aValue); }
        public IWatchable<IEnumerable<ITopologySource>> Sources { get { return iGroup.Product.Sources; } }
        public IWatchable<ITopologySource> Source { get { return iGroup.Product.Source; } }
        public ITopologyVolume Volume { get { return iGroup.Volume; } }
        public ITopologyInfo Info { get { return iGroup.Info; } }
        public ITopologyTime Time { get { return iGroup.Time; } }
        public ITopologyPlaylist Playlist { get { return iGroup.Playlist; } }
        public ITopologyRadio Radio { get { return iGroup.Radio; } }
        public ITopologyReceiver Receiver { get { return iGroup.Receiver; } }
        public ITopologyCredentials Credentials { get { return iGroup.Credentials; } }
        public IWatchable<ITopologySender> Sender { get { return iGroup.Sender; } }
        public IWatchable<ITopologyGroup> ListeningTo { get { return iListeningTo; } }
        public IWatchable<IEnumerable<ITopologyGroup>> Listeners { get { return iListeners; } }

        public void Dispose()
        {
            foreach (var binding in iBindings)
            {
                binding.Dispose();
            }
            iListeningTo.Dispose();
            iListeners.Dispose();
        }
    }
}

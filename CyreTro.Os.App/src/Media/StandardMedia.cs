/*
 * Watches the network's media endpoints and mirrors them into a name-sorted watchable list, while
 * a second watchable holds the endpoint whose Id matches the id given to SetLocal. Every add,
 * remove and SetLocal reruns UpdateMusicEndpoint, which publishes a new value only when the match
 * changes. The constructor registers this object as a watcher, and Dispose unregisters it before
 * disposing both watchables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ohLog;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The media servers of the network, sorted by name, and the one chosen with SetLocal: MusicEndpoint
    /// holds it while it is present and an empty choice otherwise. Used on the network's thread.
    /// </summary>
    public class StandardMedia : IUnorderedWatcher<IProxyMediaEndpoint>, IDisposable
    {
        /// <summary>
        /// Wraps one endpoint, or null for no choice, as the IMusicEndpoint published through
        /// MusicEndpoint.
        /// </summary>
        private class MusicEndpointValue : IMusicEndpoint
        {
            public MusicEndpointValue(IProxyMediaEndpoint aEndpoint)
            {
                Endpoint = aEndpoint;
            }

            public IProxyMediaEndpoint Endpoint { get; private set; }
        }

        private readonly ITopologyNetwork iNetwork;
        private readonly ILog iLog;
        private readonly WatchableOrdered<IProxyMediaEndpoint> iMusicEndpoints;
        private readonly Watchable<IMusicEndpoint> iMusicEndpoint;
        private string iLocalId;

        public StandardMedia(ITopologyNetwork aNetwork, ILog aLog)
        {
            iNetwork = aNetwork;
            iLog = aLog;
            iMusicEndpoints = new WatchableOrdered<IProxyMediaEndpoint>(aNetwork);
            // Starts with a null endpoint so UpdateMusicEndpoint can compare against
            // Value.Endpoint before any server is seen.
            iMusicEndpoint = new Watchable<IMusicEndpoint>(aNetwork, "StandardMedia.MusicEndpoint", new MusicEndpointValue(null));
            // Registered last, after both watchables exist, because the watcher callbacks write
            // into them.
            iNetwork.MediaEndpoints.AddWatcher(this);
        }

        public IWatchable<IMusicEndpoint> MusicEndpoint
        {
            get { return iMusicEndpoint; }
        }

        public IWatchableOrdered<IProxyMediaEndpoint> MusicEndpoints
        {
            get { return iMusicEndpoints; }
        }

        /// <summary>
        /// Chooses the server whose Id is aServerId, now or when it appears.
        /// </summary>
        public void SetLocal(string aServerId)
        {
            iLocalId = aServerId;
            UpdateMusicEndpoint();
        }

        private void UpdateMusicEndpoint()
        {
            var endpoint = iMusicEndpoints.Values.FirstOrDefault(e => e.Id == iLocalId);
            // Compares references, so finding the same endpoint again causes no update and no log
            // line.
            if (endpoint != iMusicEndpoint.Value.Endpoint)
            {
                iLog.Write("StandardMedia: music endpoint " + (endpoint != null ? endpoint.Name : "none") + "\n");
                iMusicEndpoint.Update(new MusicEndpointValue(endpoint));
            }
        }

        #region IUnorderedWatcher<IProxyMediaEndpoint>

        public void UnorderedOpen()
        {
        }

        public void UnorderedInitialised()
        {
        }

        public void UnorderedClose()
        {
        }

        public void UnorderedAdd(IProxyMediaEndpoint aItem)
        {
            // The insert index counts endpoints whose name sorts at or before the new one,
            // ignoring case, so equal names keep arrival order: with Alpha and Beta present,
            // adding beta gets index 2.
            var index = (uint)iMusicEndpoints.Values.Count(e => string.Compare(e.Name, aItem.Name, StringComparison.OrdinalIgnoreCase) <= 0);
            iMusicEndpoints.Add(aItem, index);
            UpdateMusicEndpoint();
        }

        public void UnorderedRemove(IProxyMediaEndpoint aItem)
        {
            iMusicEndpoints.Remove(aItem);
            UpdateMusicEndpoint();
        }

        #endregion

        public void Dispose()
        {
            // Unregisters first so no callback reaches the watchables after they are disposed.
            iNetwork.MediaEndpoints.RemoveWatcher(this);
            iMusicEndpoint.Dispose();
            iMusicEndpoints.Dispose();
        }
    }
}

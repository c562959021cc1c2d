/*
 * Keeps a registry of media endpoints keyed by Id and sends favourite queries and toggles to a
 * registered endpoint that supports favourites and accepts the given datum. Endpoints that
 * implement IMediaEndpointFavourites are also tracked in a second map, and their change events are
 * relayed through the manager's one event. Each Register must be matched by an UnRegister before
 * Dispose, which only asserts that both maps are empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public class MediaEndpointFavouritesManager : IMediaEndpointFavouritesManager
    {
        private readonly IDictionary<string, IMediaEndpointFavourites> iRegisteredFavourites;
        private readonly IDictionary<string, IProxyMediaEndpoint> iRegisteredEndpoints;

        public event EventHandler EventFavouritesChanged;

        public MediaEndpointFavouritesManager()
        {
            iRegisteredFavourites = new Dictionary<string, IMediaEndpointFavourites>();
            iRegisteredEndpoints = new Dictionary<string, IProxyMediaEndpoint>();
        }

        public bool IsRegistered(IProxyMediaEndpoint aEndpoint)
        {
            return iRegisteredEndpoints.ContainsKey(aEndpoint.Id);
        }

        public void Register(IProxyMediaEndpoint aEndpoint)
        {
            // Dictionary.Add throws on a duplicate Id, so an endpoint cannot be registered twice
            // without unregistering it first.
            iRegisteredEndpoints.Add(aEndpoint.Id, aEndpoint);

            if (aEndpoint is IMediaEndpointFavourites)
            {
                iRegisteredFavourites.Add(aEndpoint.Id, aEndpoint as IMediaEndpointFavourites);
                (aEndpoint as IMediaEndpointFavourites).EventFavouritesChanged += OnFavouritesChanged;
            }
        }

        public void UnRegister(IProxyMediaEndpoint aEndpoint)
        {
            Do.Assert(IsRegistered(aEndpoint));

            iRegisteredEndpoints.Remove(aEndpoint.Id);

            // Only endpoints that offered favourites at registration are in this map, so the
            // handler is detached exactly where it was attached.
            if (iRegisteredFavourites.ContainsKey(aEndpoint.Id))
            {
                var endpointWithFavourites = iRegisteredFavourites[aEndpoint.Id];
                endpointWithFavourites.EventFavouritesChanged -= OnFavouritesChanged;

                iRegisteredFavourites.Remove(aEndpoint.Id);
            }
        }

        public bool CanFavourite(IMediaDatum aMediaDatum)
        {
            return (aMediaDatum != null) && GetFavourites(aMediaDatum) != null;
        }

        public bool IsFavourited(IMediaDatum aMediaDatum)
        {
            var endpoint = GetFavourites(aMediaDatum);
            return (endpoint != null) && endpoint.IsFavourited(aMediaDatum);
        }

        public void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback)
        {
            IMediaEndpointFavourites endpoint = GetFavourites(aMediaDatum);
            // Callers are expected to check CanFavourite first; the assert catches a datum that no
            // endpoint accepts.
            Do.Assert(endpoint != null);
            endpoint.ToggleFavourited(aMediaDatum, aState, aCallback);
        }

        IMediaEndpointFavourites GetFavourites(IMediaDatum aMediaDatum)
        {
            // The first endpoint whose CanFavourite accepts the datum wins; dictionary enumeration
            // order is unspecified, so if two endpoints accept the same datum, which one answers
            // is not fixed.
            foreach (var endpoint in iRegisteredFavourites.Values)
            {
                if (endpoint.CanFavourite(aMediaDatum))
                {
                    return endpoint;
                }
            }

            return null;
        }

        private void OnFavouritesChanged(object aSender, EventArgs aArgs)
        {
            // The sender passed on is the endpoint that raised the change, not this manager.
            if(EventFavouritesChanged != null)
            {
                EventFavouritesChanged(aSender, aArgs);
            }
        }

        public void Dispose()
        {
            Do.Assert(iRegisteredFavourites.Count() == 0);
            Do.Assert(iRegisteredEndpoints.Count() == 0);
        }
    }
}

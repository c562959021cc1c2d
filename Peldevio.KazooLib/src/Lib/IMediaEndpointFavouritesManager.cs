/*
 * Favourites store that also tracks which proxy media endpoints are registered with it, and can be
 * disposed.
 */
using System;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public interface IMediaEndpointFavouritesManager : IMediaEndpointFavourites, IDisposable
    {
        bool IsRegistered( IProxyMediaEndpoint aEndpoint );
        void Register( IProxyMediaEndpoint aEndpoint );
        void UnRegister( IProxyMediaEndpoint aEndpoint );
    }
}

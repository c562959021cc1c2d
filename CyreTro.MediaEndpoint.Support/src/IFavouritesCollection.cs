/*
 * Disposable, watchable set of favourites that can be looked up by datum, toggled asynchronously,
 * and refreshed, with a flag to force the refresh.
 */
using System;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IFavouritesCollection : IDisposable
    {
        IWatchable<IFavourites> WatchableFavourites { get; }
        Task ToggleFavourited(IMediaDatum aMediaDatum, bool aState);
        IFavourite this[IMediaDatum aMediaDatum] { get; }
        void Refresh(bool aForce);
    }
}

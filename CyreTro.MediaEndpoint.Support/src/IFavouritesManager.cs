/*
 * Disposable hub holding separate watchable favourite sets for albums, artists, playlists and
 * tracks, each with its own refresh that takes a force flag. It also toggles a datum's favourite
 * state, tests whether a datum is a favourite, and checks whether a datum can be favourited.
 */
using System;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IFavouritesManager : IDisposable
    {
        IWatchable<IFavourites> Albums { get; }
        void RefreshAlbums(bool aForce);

        IWatchable<IFavourites> Artists { get; }
        void RefreshArtists(bool aForce);

        IWatchable<IFavourites> Playlists { get; }
        void RefreshPlaylists(bool aForce);

        IWatchable<IFavourites> Tracks { get; }
        void RefreshTracks(bool aForce);

        Task ToggleFavourited(IMediaDatum aMediaDatum, bool aState);
        bool Contains(IMediaDatum aMediaDatum);
        bool CanFavourite(IMediaDatum aMediaDatum);
    }
}

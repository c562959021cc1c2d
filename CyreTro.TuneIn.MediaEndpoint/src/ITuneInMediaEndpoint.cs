/*
 * Declares the TuneIn endpoint contract (authentication state, a write-only password, a password
 * check and a radio schedule lookup by id) and a disposable favourites manager that checks and
 * toggles favourite state per datum.
 */
using System;
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn.MediaEndpoint
{
    public interface ITuneInEndpoint : IStreamingServiceMediaEndpoint, IFolderProvider
    {
        bool IsAuthenticated { get; }
        string Username { get; set; }
        string Password { set; }
        bool Verify(string aPassword);
        Task<string> GetRadioSchedule(string aId);
    }

    public interface ITuneInFavouritesManager : IFolderProvider, IDisposable
    {
        bool CanFavourite(IMediaDatum aDatum);
        bool IsFavourited(IMediaDatum aMediaDatum);
        Task ToggleFavourited(IMediaDatum aMediaDatum, bool aState);
    }
}

/*
 * Callback-style favourites API: a toggle completes through an Action, queries answer
 * synchronously, and an event signals changes.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IMediaEndpointFavourites
    {
        event EventHandler EventFavouritesChanged;

        void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback);
        bool IsFavourited(IMediaDatum aMediaDatum);
        bool CanFavourite(IMediaDatum aMediaDatum);
    }
}

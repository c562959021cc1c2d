/*
 * Lookup of the favourite entry for a given media datum.
 */
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IFavourites
    {
        IFavourite this[IMediaDatum aDatum] { get; }
    }
}

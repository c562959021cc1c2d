/*
 * Builds an IFavourite either from an item of type T or from a media datum.
 */
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IFavouritesFactory<T>
    {
        IFavourite Create(T aItem);
        IFavourite Create(IMediaDatum aDatum);
    }
}

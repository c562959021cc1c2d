/*
 * Describes an artist with an id, name, artwork at any requested size and extra artwork items, and
 * fetches the artist's albums as an asynchronous snapshot filtered by EAlbumTypeFilter.
 */
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using System.Collections.Generic;

namespace CyreTro.Tidal
{
    public interface IArtist
    {
        uint Id { get; }
        string Name { get; }
        string Url { get; }

        string ETag { get; }

        string ArtworkUri(uint aWidth, uint aHeight);

        IEnumerable<IArtwork> AdditionalArtwork { get; }

        Task<ISnapshot<IAlbum>> GetAlbums(EAlbumTypeFilter aTypeFilter);
    }

    public interface IArtwork
    {
        string GetUri(uint aWidth, uint aHeight);
    }
}

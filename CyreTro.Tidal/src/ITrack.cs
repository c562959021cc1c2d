/*
 * Describes a streamable track. Its core metadata is settable, while its sales, label, album-name
 * and artist-name fields are read-only. It offers asynchronous lookups of the full album and
 * artist.
 */
using System.Threading.Tasks;

namespace CyreTro.Tidal
{
    public interface ITrack : IStreamable
    {
        uint Id { get; set; }
        string Title { get; set; }
        uint Duration { get; set; }
        uint TrackNumber { get; set; }
        uint VolumeNumber { get; set; }
        string Version { get; set; }
        uint Popularity { get; set; }
        string Copyright { get; set; }
        string Description { get; set; }
        string Url { get; set; }
        string SalesStartDate { get; }
        bool SalesReady { get; }
        bool AlbumOnly { get; }
        string PriceCode { get; }
        IRecordLabel RecordLabel { get; }
        string AlbumName { get; }
        string ArtistName { get; }

        string ArtworkUri(uint aWidth, uint aHeight);

        string ETag { get; }

        Task<IAlbum> GetAlbum();
        Task<IArtist> GetArtist();
    }
}

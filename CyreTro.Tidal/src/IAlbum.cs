/*
 * Describes an album as read-only metadata plus artwork sized on request, with asynchronous
 * lookups of its artist and track list. Also defines the filter that chooses which kinds of album
 * an artist listing returns.
 */
using System;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    /// <summary>
    /// Passed to IArtist.GetAlbums. ALL is the first member, so it is the value of an unset filter.
    /// </summary>
    public enum EAlbumTypeFilter
    {
        ALL,
        ALBUMS,
        EPSANDSINGLES,
        COMPILATIONS
    };

    public interface IAlbum : IStreamable
    {
        uint Id { get; }
        string Title { get; }
        uint Duration { get; }
        uint NumberOfTracks { get; }
        uint NumberOfVolumes { get; }
        /// <summary>
        /// ReleaseDate is a DateTime, while ReleaseYear and SalesStartDate are plain strings.
        /// </summary>
        DateTime ReleaseDate { get; }
        string Copyright { get; }
        string Type { get; }
        string Url { get; }
        string ReleaseYear { get; }
        string AlbumCover { get; }
        uint PartialNumberOfTracks { get; }
        string Genre { get; }
        string SalesStartDate { get; }
        bool SalesReady { get; }
        bool AlbumOnly { get; }
        bool TrackOnly { get; }
        string PriceCode { get; }
        string Cover { get; }

        string ArtworkUri(uint aWidth, uint aHeight);

        string ArtistName { get; }

        uint ArtistId { get; }


        string ETag { get; }

        IRecordLabel RecordLabel { get; }

        Task<IArtist> GetArtist();

        Task<ISnapshot<ITrack>> GetTracks();
    }
}

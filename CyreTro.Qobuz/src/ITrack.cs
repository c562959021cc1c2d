/*
 * Describes a track as an IStreamable with settable identity, position, duration and availability
 * flags, while its composer, performer, album and the album and artist names are get-only.
 */
namespace CyreTro.Qobuz
{
    public interface ITrack : IStreamable
    {
        string Id { get; set; }
        IArtist Composer { get; }
        string Performers { get; set; }
        IAlbum Album { get; }
        IArtist Performer { get; }
        uint Duration { get; set; }
        string Title { get; set; }
        string Copyright { get; set; }
        uint MediaNumber { get; set; }
        uint TrackNumber { get; set; }
        string Version { get; set; }
        bool Purchasable { get; set; }
        bool Previewable { get; set; }
        bool Sampleable { get; set; }
        bool Downloadable { get; set; }
        bool Displayable { get; set; }
        int PurchasableAt { get; set; }
        string AlbumName { get; }
        string ArtistName { get; }
    }
}

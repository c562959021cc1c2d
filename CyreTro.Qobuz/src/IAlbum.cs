/*
 * Declares the album contract as an IStreamable: counts, ids, text, flags and links are settable,
 * while genre, image pack, label, artist, composer, artist name and description are get-only.
 */
namespace CyreTro.Qobuz
{
    public interface IAlbum : IStreamable
    {
        uint NumberOfTracks { get; set; }
        IGenre Genre { get; }
        IImagePack Image { get; }
        uint MediaCount { get; set; }
        IRecordLabel RecordLabel { get; }
        string Id { get; set; }
        /// <summary>
        /// ReleasedAt and PurchasableAt are strings here, whereas ITrack exposes PurchasableAt as
        /// an int.
        /// </summary>
        string ReleasedAt { get; set; }
        uint Duration { get; set; }
        string Title { get; set; }
        IArtist Artist { get; }
        string QobuzId { get; set; }
        float Popularity { get; set; }
        bool Purchasable { get; set; }
        bool Previewable { get; set; }
        bool Sampleable { get; set; }
        bool Downloadable { get; set; }
        bool Displayable { get; set; }
        string PurchasableAt { get; set; }
        string ArtistName { get; }
        IArtist Composer { get; }
        string Description { get; }
        string Copyright { get; set; }
        string ProductUrl { get; set; }
        string Url { get; set; }
        string Slug { get; set; }
        string RelativeUrl { get; set; }   
    }
}

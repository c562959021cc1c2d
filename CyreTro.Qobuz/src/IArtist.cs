/*
 * Describes an artist with a settable id, name, slug and album counts; only the image pack is
 * get-only.
 */
namespace CyreTro.Qobuz
{
    public interface IArtist
    {
        string Id { get; set; }
        uint AlbumsCount { get; set; }
        string Slug { get; set; }
        string Name { get; set; }
        IImagePack Image { get; }
        uint AlbumsAsPrimaryComposerCount { get; set; }
        uint AlbumsAsPrimaryArtistCount { get; set; }
    }
}

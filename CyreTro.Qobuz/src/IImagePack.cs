/*
 * Holds one string for each image variant, from thumbnail up to mega, plus a back image.
 */
namespace CyreTro.Qobuz
{
    public interface IImagePack
    {
        string Thumbnail { get; set; }
        string Small { get; set; }
        string Medium { get; set; }
        string Large { get; set; }
        string ExtraLarge { get; set; }
        string Mega { get; set; }
        string Back { get; set; }
    }
}

/*
 * Shared by IAlbum and ITrack: a streaming flag plus an int start value.
 */
namespace CyreTro.Qobuz
{
    public interface IStreamable
    {
        bool AllowStreaming { get; set; }
        int StreamStartDate { get; set; }
    }
}

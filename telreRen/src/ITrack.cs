/*
 * Track in a playlist, serialized through TrackConvertor with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using CyreTro.Os.App;

namespace telreRen
{
    [JsonConverter(typeof (TrackConvertor))]
    public interface ITrack : IOrderedMetadataStorageItem
    {
        IPlaylist Playlist { get; }
    }
}

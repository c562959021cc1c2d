/*
 * Playlist: an ordered metadata item holding its tracks, serialized with Newtonsoft.Json through
 * PlaylistConvertor.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using CyreTro.Os.App;

namespace telreRen
{
    [JsonConverter(typeof (PlaylistConvertor))]
    public interface IPlaylist : IOrderedMetadataStorageItem
    {
        IEnumerable<ITrack> Tracks { get; }
    }
}

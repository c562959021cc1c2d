using System;
using Newtonsoft.Json;
using CyreTro.Os.App;

namespace telreRen
{
    /// <summary>
    /// Representation of a track within a playlist. Playlist is not stored: PlaylistConvertor sets it
    /// again when the playlist is read back.
    /// </summary>
    public class Track : ITrack
    {
        /// <summary>
        /// A new track with fresh Ids, used when reading from storage.
        /// </summary>
        public Track()
        {
            Id = Guid.NewGuid().ToString();
            UpdateId = Guid.NewGuid().ToString();
            Created = DateTime.Now;
            LastModified = DateTime.Now;
            Version = telreRen.Playlist.kCurrentVersion;
        }

        /// <summary>
        /// A new track belonging to aPlaylist.
        /// </summary>
        public Track(IPlaylist aPlaylist)
            : this()
        {
            Playlist = aPlaylist;
        }

        /// <summary>
        /// A copy of aTrack with the same Id.
        /// </summary>
        public Track(ITrack aTrack)
        {
            Id = aTrack.Id;
            UpdateId = aTrack.UpdateId;
            Created = aTrack.Created;
            LastModified = aTrack.LastModified;
            Position = aTrack.Position;
            Version = aTrack.Version;
            MediaDatum = aTrack.MediaDatum;
            Playlist = aTrack.Playlist;
        }

        public string Id { get; set; }
        public string UpdateId { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastModified { get; set; }
        [JsonConverter(typeof(VersionJsonConverter))]
        public Version Version { get; set; }
        public UInt32 Position { get; set; }
        [JsonConverter(typeof(MediaDatumJsonConverter))]
        public IMediaDatum MediaDatum { get; set; }
        [JsonIgnore]
        public IPlaylist Playlist { get; set; }
    }
}

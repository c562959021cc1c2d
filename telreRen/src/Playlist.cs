using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Linq;

namespace telreRen
{
    /// <summary>
    /// Representation of a Playlist
    /// </summary>
    public class Playlist : IPlaylist
    {
        /// <summary>
        /// Public constructor, initialises ID's etc. and creates a playlist with default data. 
        /// If you require to create a Playlist with predefined data use the constructor after this
        /// one.
        /// </summary>
        public Playlist()
        {
            // A new playlist always gets a fresh Id and UpdateId and sits at position 0 until the
            // provider places it.
            Id = Guid.NewGuid().ToString();
            UpdateId = Guid.NewGuid().ToString();
            Created = DateTime.Now;
            LastModified = DateTime.Now;
            Position = 0;
            Tracks = new List<ITrack>();
            Version = kCurrentVersion;
        }

        /// <summary>
        /// Construct from theo ther constructor, references the tracks in <see cref="IPlaylist.Tracks"/>
        /// which maybe undesirable.
        /// </summary>
        /// <param name="aPlaylist"></param>
        public Playlist(IPlaylist aPlaylist)
        {
            Id = aPlaylist.Id;
            UpdateId = aPlaylist.UpdateId;
            Created = aPlaylist.Created;
            LastModified = aPlaylist.LastModified;
            Position = aPlaylist.Position;
            MediaDatum = aPlaylist.MediaDatum;

            // build new copies of all tracks and ensure Playlist is referenced
            var tracks = new List<ITrack>();
            foreach (var track in aPlaylist.Tracks)
            {
                tracks.Add(new Track(track) { Playlist = this });
            }

            Tracks = tracks;

            Version = aPlaylist.Version;
        }

        public static Version kCurrentVersion = new Version(2, 0);

        /// <summary>
        /// <see cref="IStorageItem.Id"/>
        /// </summary>
        public string Id
        {
            get;
            set;
        }
        /// <summary>
        /// <see cref="IMetadataStorageItem.UpdateId"/>
        /// </summary>
        public string UpdateId
        {
            get;
            set;
        }
        /// <summary>
        /// <see cref="IMetadataStorageItem.Created"/>
        /// </summary>
        public DateTime Created
        {
            get;
            set;
        }
        /// <summary>
        /// <see cref="IMetadataStorageItem.LastModified"/>
        /// </summary>
        public DateTime LastModified
        {
            get;
            set;
        }
        /// <summary>
        /// <see cref="IStorageItem.Version"/>
        /// </summary>
        [JsonConverter(typeof(VersionJsonConverter))]
        public Version Version
        {
            get;
            set;
        }
        /// <summary>
        /// <see cref="IOrderedStorageItem.Position"/>
        /// </summary>
        public UInt32 Position
        {
            get;
            set;
        }
        [JsonConverter(typeof(MediaDatumJsonConverter))]
        public IMediaDatum MediaDatum
        {
            get;
            set;
        }
        /// <summary>
        /// <see cref="IPlaylist.Tracks"/>
        /// </summary>
        public IEnumerable<ITrack> Tracks
        {
            get;
            set;
        }
        /// <summary>
        /// Equality uses Id alone, so two versions of the same playlist with different UpdateIds
        /// compare equal here.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is IPlaylist)
            {
                var other = (IPlaylist)obj;
                return other.Id == this.Id;
            }

            return false;
        }
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}

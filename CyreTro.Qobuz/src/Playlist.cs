/*
 * Holds one playlist record mapped from JSON, including three lists of image strings and a track
 * count renamed from tracks_count. Deserialize then attaches the client and ETag and sets nothing
 * else.
 */
using System;
using System.Collections.Generic;
using RestSharp.Deserializers;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz
{
    internal class Playlist : IPlaylist, IDeserializable<QobuzClient>
    {
        public Playlist()
        {
        }

        public List<string> Images { get; set; }
        public List<string> Images150 { get; set; }
        public List<string> Images300 { get; set; }
        [DeserializeAs(Name="tracks_count")]
        
        public uint NumberOfTracks { get; set; }
        public uint UsersCount { get; set; }
        /// <summary>
        /// Numeric here, whereas Album and Artist keep Id as a string.
        /// </summary>
        public uint Id { get; set; }
        public uint Duration { get; set; }
        /// <summary>
        /// Integer time value kept as received, with no conversion to a date.
        /// </summary>
        public int UpdatedAt { get; set; }
        public bool IsPublic { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }

        public QobuzClient Client { get; set; }
        public string ETag { get; set; }

        public void Deserialize(QobuzClient aClient, String aETag)
        {
            Client = aClient;
            ETag = aETag;
        }
    }
}

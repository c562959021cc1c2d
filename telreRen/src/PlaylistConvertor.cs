using Newtonsoft.Json.Converters;
using System;

namespace telreRen
{
    // custom converter which creates a Playlist
    internal class PlaylistConvertor : CustomCreationConverter<IPlaylist>
    {
        public override IPlaylist Create(Type objectType)
        {
            return new Playlist();
        }

        /// <summary>
        /// Tracks deserialize without a back-reference to their playlist, so each is copied with
        /// Playlist pointing at the new playlist.
        /// </summary>
        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            var ret = base.ReadJson(reader, objectType, existingValue, serializer) as Playlist;

            // now we need to replace all tracks to set a pointer to the parent playlist for each track 
            var newTracks = new System.Collections.Generic.List<ITrack>();
            foreach (var track in ret.Tracks)
            {
                newTracks.Add(new Track(track) { Playlist = ret });
            }
            ret.Tracks = newTracks;

            return ret;
        }
    }
}

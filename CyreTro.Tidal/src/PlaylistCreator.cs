/*
 * Holds only the numeric id of a playlist's creator, which Playlist.CreatorId reads, and records
 * the client and ETag when bound.
 */
using RestSharp.Deserializers;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    class PlaylistCreator : IDeserializable<TidalClient>
    {
        public PlaylistCreator()
        {
        }

        public uint Id { get; set; }

        #region IDeserializable<TidalClient> Members

        public TidalClient Client { get; set; }

        public string ETag { get; set; }

        public void Deserialize(TidalClient aClient, string aETag)
        {
            Client = aClient;
            ETag = aETag;
        }

        #endregion
    }
}

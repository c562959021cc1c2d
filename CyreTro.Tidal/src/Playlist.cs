/*
 * Models a playlist from the service, bound to a TidalClient by Deserialize, which also binds the
 * nested creator. Save, Delete and the AddTrack methods hand this playlist object itself to the
 * client. Track listing and artwork lookups use Uuid rather than the numeric Id. Every call uses
 * the client's own cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using RestSharp.Deserializers;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    class Playlist : IPlaylist, IDeserializable<TidalClient>
    {
        public Playlist()
        {
        }

        public uint Id { get; set; }

        public string Uuid { get; set; }

        public string Title { get; set; }

        public uint NumberOfTracks { get; set; }

        /// <summary>
        /// Reads through the nested creator, so it depends on the response having carried a
        /// "creator" object.
        /// </summary>
        public uint CreatorId
        {
            get
            {
                return CreatorInternal.Id;
            }
        }

        [DeserializeAsAttribute(Name = "creator")]
        public PlaylistCreator CreatorInternal { get; set; }

        public string Description { get; set; }

        public uint Duration { get; set; }

        public DateTime LastUpdated { get; set; }

        public DateTime Created { get; set; }

        public string Type { get; set; }

        public bool IsPublicPlaylist { get; set; }

        public string Url { get; set; }

        public Task<bool> Save()
        {
            return Client.SavePlaylist(this, Client.CancellationToken);
        }

        public Task<bool> Delete()
        {
            return Client.DeletePlaylist(this, Client.CancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetTracks()
        {
            return Client.GetPlaylistTracks(Uuid, null, Client.CancellationToken);
        }

        public Task<bool> AddTrack(ITrack aTrack, uint aPosition)
        {
            // Wraps the single track in a one-element list, so adding one track and adding many go
            // through the same client call, with aPosition passed unchanged.
            return Client.AddPlaylistTracks(this, new List<ITrack> { aTrack }, aPosition, Client.CancellationToken);
        }

        public Task<bool> AddTracks(IList<ITrack> aTracks, uint aPosition)
        {
            return Client.AddPlaylistTracks(this, aTracks, aPosition, Client.CancellationToken);
        }

        public string ArtworkUri(uint aWidth, uint aHeight)
        {
            return Client.GetPlaylistArtworkUri(Uuid, aWidth, aHeight);
        }

        #region IDeserializable<TidalClient> Members

        public TidalClient Client { get; set; }

        public string ETag { get; set; }

        /// <summary>
        /// Binding must follow deserialization, since every method above calls through Client. The
        /// creator is bound only when it is present.
        /// </summary>
        public void Deserialize(TidalClient aClient, string aETag)
        {
            Client = aClient;
            ETag = aETag;

            if (CreatorInternal != null)
            {
                CreatorInternal.Deserialize(aClient, aETag);
            }
        }

        #endregion
        #region object overrides

        public override string ToString()
        {
            return string.Format("Playlist ({0})", Title);
        }

        #endregion
    }
}

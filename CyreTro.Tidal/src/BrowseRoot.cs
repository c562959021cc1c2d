/*
 * Describes one browsable category from the service: a name, a path, an image key and flags saying
 * which kinds of content it holds. Once Deserialize has bound a client, each Get method passes
 * this object itself to the matching client browse call, with the client's cancellation token.
 * ArtworkUri builds a sized image URI from the image key.
 */
using System;
using System.Threading.Tasks;

using RestSharp.Deserializers;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    class BrowseRoot : IBrowseRoot, IDeserializable<TidalClient>
    {
        public BrowseRoot()
        {
        }

        public string Name { get; set; }

        public string Path { get; set; }

        [DeserializeAsAttribute(Name = "image")]
        public string ArtworkInternal { get; set; }

        /// <summary>
        /// These flags only describe the category; the Get methods below call the client whether or
        /// not the matching flag is set.
        /// </summary>
        public bool HasPlaylists { get; set; }

        public bool HasArtists { get; set; }

        public bool HasAlbums { get; set; }

        public bool HasTracks { get; set; }

        public string RootType { get; set; }

        public Task<ISnapshot<IPlaylist>> GetPlaylists()
        {
            return Client.BrowsePlaylists(this, null, Client.CancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetArtists()
        {
            return Client.BrowseArtists(this, null, Client.CancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetAlbums()
        {
            return Client.BrowseAlbums(this, null, Client.CancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetTracks()
        {
            return Client.BrowseTracks(this, null, Client.CancellationToken);
        }

        public string ArtworkUri(uint aWidth, uint aHeight)
        {
            // Uses the same scheme as Artwork, where dashes in the "image" value become slashes. A
            // missing value returns an empty string before Client is used.
            if (String.IsNullOrEmpty(ArtworkInternal))
            {
                return String.Empty;
            }
            return Client.GetImageServiceUri(ArtworkInternal.Replace("-", "/"), aWidth, aHeight);
        }

        #region IDeserializable<TidalClient> Members

        public TidalClient Client { get; set; }

        public string ETag { get; set; }

        public void Deserialize(TidalClient aClient, string aETag)
        {
            Client = aClient;
            ETag = aETag;
        }

        #endregion

        #region object overrides

        public override string ToString()
        {
            return String.Format("BrowseRoot ({0})", Name);
        }

        #endregion
    }
}

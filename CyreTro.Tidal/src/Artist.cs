/*
 * Models an artist from the service and binds it to a TidalClient after deserialization.
 * Deserialize stores the client and ETag and passes them to each Artwork in the "images" list, so
 * each one can build its image URI through the same client. Artwork and album lookups delegate to
 * the client by this artist's Id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using RestSharp;
using RestSharp.Deserializers;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    class Artist : IArtist, IDeserializable<TidalClient>
    {
        public Artist()
        {
        }

        public uint Id { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        [DeserializeAsAttribute(Name="images")]
        public List<Artwork> ArtworkInternal { get; set; }

        public IEnumerable<IArtwork> AdditionalArtwork
        {
            get
            {
                // Returns null, not an empty sequence, when the response had no "images" list, so
                // callers must check before enumerating.
                if (ArtworkInternal == null)
                {
                    return null;
                }

                return ArtworkInternal.AsEnumerable<IArtwork>();
            }
        }

        public string ArtworkUri(uint aWidth, uint aHeight)
        {
            return Client.GetArtistArtworkUri(Id, aWidth, aHeight);
        }

        public Task<ISnapshot<IAlbum>> GetAlbums(EAlbumTypeFilter aTypeFilter)
        {
            return Client.GetArtistAlbums(Id, aTypeFilter, null, Client.CancellationToken);
        }

        #region IDeserializable<TidalClient> Members

        public TidalClient Client { get; set; }

        public string ETag { get; set; }

        public void Deserialize(TidalClient aClient, string aETag)
        {
            Client = aClient;
            ETag = aETag;

            if (ArtworkInternal != null)
            {
                foreach (Artwork artwork in ArtworkInternal)
                {
                    artwork.Deserialize(aClient, aETag);
                }
            }
        }

        #endregion
        #region object overrides

        public override string ToString()
        {
            return string.Format("Artist ({0})", Name);
        }

        #endregion
    }
}

/*
 * Holds one image key and turns it into a sized image URI through the bound client.
 */
using System;

using RestSharp.Deserializers;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    class Artwork : IArtwork, IDeserializable<TidalClient>
    {
        public Artwork()
        {
        }

        public string Main { get; set; }

        public string GetUri(uint aWidth, uint aHeight)
        {
            // Dashes become slashes before the client call, so "ab-cd" is passed as "ab/cd". A
            // null or empty Main returns an empty string without touching Client.
            if (!String.IsNullOrEmpty(Main))
            {
                return Client.GetImageServiceUri(Main.Replace("-", "/"), aWidth, aHeight);
            }

            return String.Empty;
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
    }
}

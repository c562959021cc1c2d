/*
 * Wraps a favourited item together with its creation time. Deserialize binds the client and ETag
 * to the wrapper, then to the item if the response included one.
 */
using System;

using RestSharp.Deserializers;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    class Favourite<T> : IDeserializable<TidalClient> where T : IDeserializable<TidalClient>
    {
        public Favourite()
        {
        }

        public DateTime Created { get; set; }

        /// <summary>
        /// The constraint on T lets binding reach the item without knowing its concrete type.
        /// </summary>
        public T Item { get; set; }

        #region IDeserializable<TidalClient> Members

        public TidalClient Client { get; set; }

        public string ETag { get; set; }

        public void Deserialize(TidalClient aClient, string aETag)
        {
            Client = aClient;
            ETag = aETag;

            if (Item != null)
            {
                Item.Deserialize(aClient, aETag);
            }
        }

        #endregion
    }
}

/*
 * Plain record label data for albums and tracks: label, sub-label and provider ids and names.
 * Deserialize only records the client and ETag passed in, because a label has no nested objects
 * and makes no client calls.
 */
using RestSharp.Deserializers;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    class RecordLabel : IRecordLabel, IDeserializable<TidalClient>
    {
        public RecordLabel()
        {
        }

        public uint Id { get; set; }

        public string Name { get; set; }

        public uint SubLabelId { get; set; }

        public string SubLabelName { get; set; }

        public uint ProviderId { get; set; }

        public string ProviderName { get; set; }

        #region IDeserializable<TidalClient> Members

        public TidalClient Client { get; set; }

        public string ETag { get; set; }

        public void Deserialize(TidalClient aSession, string aETag)
        {
            Client = aSession;
            ETag = aETag;
        }

        #endregion
    }
}

/*
 * Represents one page of a listed response: the total item count across all pages (read from
 * "totalNumberOfItems"), the page's limit and offset, and its items. Each item must be bindable,
 * so a caller can run Deserialize on it after the page arrives.
 */
using System.Collections.Generic;

using RestSharp.Deserializers;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    class DeserializableFragment<T> where T : IDeserializable<TidalClient>
    {
        public DeserializableFragment()
        {
        }

        [DeserializeAsAttribute(Name="totalNumberOfItems")]
        public uint Total
        {
            get;
            set;
        }
        public uint Limit
        {
            get;
            set;
        }
        public uint Offset
        {
            get;
            set;
        }

        public List<T> Items
        {
            get;
            set;
        }
    }
}

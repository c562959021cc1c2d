/*
 * Plain data holder for a record label mapped from JSON, with supplier_id and albums_count renamed
 * onto SupplierId and AlbumsCount; it has no Deserialize step.
 */
using RestSharp.Deserializers;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz
{
    internal class RecordLabel : IRecordLabel
    {
        public RecordLabel()
        {
        }

        public uint Id { get; set; }
        [DeserializeAs(Name="supplier_id")]
        public uint SupplierId { get; set; }
        [DeserializeAs(Name="albums_count")]
        public uint AlbumsCount { get; set; }
        public string Name { get; set; }
        public string Slug { get; set; }
    }
}

using System.Runtime.Serialization;
using Newtonsoft.Json;
using CyreTro.Os.App;

namespace telreRen
{
    /// <summary>
    /// Stores a TInterface as JSON text and reads it back as a TClass; the tag manager travels in
    /// the serializer's context for MediaDatumJsonConverter.
    /// </summary>
    public class JsonSerializer<TInterface, TClass> : ISerializer<TInterface, string> where TClass : TInterface
    {
        private readonly JsonSerializerSettings iSettings;

        public JsonSerializer(ITagManager aTagManager)
        {
            iSettings = new JsonSerializerSettings { Context = new StreamingContext(StreamingContextStates.All, aTagManager) };
        }

        public TInterface Deserialize(string aBlob)
        {
            return JsonConvert.DeserializeObject<TClass>(aBlob, iSettings);
        }

        public string Serialize(TInterface aObject)
        {
            return JsonConvert.SerializeObject(aObject, iSettings);
        }
    }
}

/*
 * Writing builds a JObject with Id, Types and Metadata members and writes it in one step, and
 * reading loads the whole object back and rebuilds a MediaDatum from those same member names, so
 * the two methods must agree on them. Tags travel only as their numeric Id and are turned back
 * into ITag objects through the tag manager. A JSON null reads as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyreTro.Os.App;

namespace telreRen
{
    /// <summary>
    /// Stores a datum as its id, its type tag ids and its tag/values pairs. Reading needs the
    /// ITagManager that JsonSerializer&lt;,&gt; puts in the serializer's context; tags it no longer
    /// knows are left out.
    /// </summary>
    public class MediaDatumJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Accepts IMediaDatum itself and every type that implements it, but ReadJson always
            // returns a MediaDatum, whatever objectType asked for.
            return typeof(IMediaDatum).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // The context must hold an ITagManager; any other object there makes this cast throw
            // InvalidCastException.
            var tagManager = (ITagManager)serializer.Context.Context;
            var json = JObject.Load(reader);

            var metadata = new MediaMetadata();
            // Metadata must be present and hold only objects, as WriteJson produces; each element
            // is cast to JObject.
            foreach (JObject pair in json["Metadata"])
            {
                // The Tag member must be a number that fits a uint for this cast to succeed.
                var tag = ToTag(tagManager, (uint)pair["Tag"]);
                if (tag != null)
                {
                    metadata.Add(tag, new MediaValue(pair["Values"].Select(v => (string)v)));
                }
            }

            // The query is lazy and runs once, when ToArray is called below; an unknown type tag
            // just shortens the array, so ids [3, 99] with 99 unknown give only tag 3.
            var types = json["Types"].Select(t => ToTag(tagManager, (uint)t)).Where(t => t != null);
            // Arguments go in the order metadata, id, types.
            return new MediaDatum(metadata, (string)json["Id"], types.ToArray());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var datum = (IMediaDatum)value;
            var json = new JObject();
            json.Add("Id", datum.Id);
            json.Add("Types", new JArray(datum.Type.Select(t => t.Id)));
            // Each pair of the datum is stored as {"Tag": tag id, "Values": [strings]}.
            json.Add("Metadata", new JArray(datum.Select(p => new JObject(new JProperty("Tag", p.Key.Id), new JProperty("Values", new JArray(p.Value.Values))))));
            json.WriteTo(writer);
        }

        private static ITag ToTag(ITagManager aTagManager, uint aId)
        {
            try
            {
                // Only KeyNotFoundException from the indexer is turned into null; any other
                // exception passes to the caller.
                return aTagManager[aId];
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }
    }
}

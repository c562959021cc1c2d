/*
 * Reads and writes Version values as JSON strings, and a JSON null as null.
 */
using System;
using Newtonsoft.Json;

namespace telreRen
{
    /// <summary>
    /// Stores a Version as its string form, e.g. "2.0".
    /// </summary>
    public class VersionJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Version);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            // The token must be a string and parse as a version, e.g. "1.2.3"; a number or other
            // text throws.
            return Version.Parse((string)reader.Value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes only the set parts, so new Version(1, 2) becomes "1.2".
            writer.WriteValue(value.ToString());
        }
    }
}

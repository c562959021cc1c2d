/*
 * Converts tags, media values and media data to and from JsonObject trees so that metadata can be
 * stored and rebuilt. A tag is written as its numeric Id alone and is resolved back through an
 * ITagManager. A media value becomes a Values array. A media datum combines its Id, a Metadata
 * array of Tag/MediaValue pairs and a Types array of tags. On reading, tags that the manager does
 * not know are dropped rather than failing the whole datum.
 */
using System.Collections.Generic;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    static internal class MediaMetadataSerialisationExtensions
    {
        static public JsonObject ToJson(this ITag aTag)
        {
            JsonObject json = new JsonObject();
            json.Add("Id", (long)aTag.Id);
            return json;
        }

        static public ITag ToTag(this JsonObject aJson, ITagManager aTagManager)
        {
            // Reads the Id written by ToJson(ITag). A missing or non-integer Id fails here,
            // outside the try.
            uint id = ((JsonInteger)aJson["Id"]).ValueUint;
            // An unknown tag id yields null instead of an exception, so callers can skip tags that
            // are no longer registered.
            try
            {
                return aTagManager[id];
            }
            catch (KeyNotFoundException)
            {
            }
            return null;
        }

        static public JsonObject ToJson(this IMediaValue aMediaValue)
        {
            JsonObject json = new JsonObject();
            JsonArray array = new JsonArray();
            foreach (var value in aMediaValue.Values)
            {
                array.Add(value);
            }
            json.Add("Values", array);
            return json;
        }

        static public IMediaValue ToMediaValue(this JsonObject aJson)
        {
            List<string> vals = new List<string>();
            foreach (JsonValue val in (JsonArray)aJson["Values"])
            {
                // Each element is read back with ToString, so the rebuilt MediaValue holds strings
                // whatever JSON type was stored.
                vals.Add(val.ToString());
            }
            return new MediaValue(vals);
        }

        static public JsonObject ToJson(this IMediaDatum aMediaDatum)
        {
            JsonObject json = new JsonObject();
            json.Add("Id", aMediaDatum.Id);
            {
                JsonArray array = new JsonArray();
                foreach (var pair in aMediaDatum)
                {
                    var mdPair = new JsonObject();
                    mdPair.Add("Tag", pair.Key.ToJson());
                    mdPair.Add("MediaValue", pair.Value.ToJson());
                    array.Add(mdPair);
                }
                json.Add("Metadata", array);
            }
            {
                JsonArray array = new JsonArray();
                foreach (var tag in aMediaDatum.Type)
                {
                    array.Add(tag.ToJson());
                }
                json.Add("Types", array);
            }
            return json;
        }

        static public IMediaDatum ToMediaDatum(this JsonObject aJson, ITagManager aTagManager)
        {
            MediaMetadata metadata = new MediaMetadata();
            {
                string id = aJson["Id"].ToString();
                foreach (JsonObject jsonPair in (JsonArray)aJson["Metadata"])
                {
                    // A pair whose tag no longer resolves is skipped along with its value, so the
                    // rebuilt datum can hold fewer entries than were saved.
                    var tag = ((JsonObject)jsonPair["Tag"]).ToTag(aTagManager);
                    if (tag != null)
                    {
                        var val = ((JsonObject)jsonPair["MediaValue"]).ToMediaValue();
                        metadata.Add(tag, val);
                    }
                }
                List<ITag> tags = new List<ITag>();
                foreach (var jsonTag in (JsonArray)aJson["Types"])
                {
                    // Type tags are filtered the same way as the metadata tags above.
                    var tag = (jsonTag as JsonObject).ToTag(aTagManager);
                    if( tag != null ) 
                    {
                        tags.Add(tag);
                    }
                }
                return new MediaDatum(metadata, id, tags.ToArray());
            }
        }
    }
}

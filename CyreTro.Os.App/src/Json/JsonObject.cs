/*
 * A JSON object backed by two collections kept in step: a list that fixes member order for
 * enumeration and Serialise, and a dictionary that gives key lookup. Every Add overload funnels
 * into Add(string, JsonValue), the only place either collection is written.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A JSON object; members keep the order they were added in. The indexer gives null for a
    /// missing key, and adding a key twice throws.
    /// </summary>
    public class JsonObject : JsonValue, IEnumerable<KeyValuePair<string, JsonValue>>
    {
        private readonly List<KeyValuePair<string, JsonValue>> iMembers;
        private readonly Dictionary<string, JsonValue> iLookup;

        public JsonObject()
        {
            iMembers = new List<KeyValuePair<string, JsonValue>>();
            iLookup = new Dictionary<string, JsonValue>();
        }

        public JsonValue this[string aKey]
        {
            get
            {
                JsonValue value;
                return iLookup.TryGetValue(aKey, out value) ? value : null;
            }
        }

        public void Add(string aKey, JsonValue aValue)
        {
            // The dictionary goes first so a duplicate key throws ArgumentException before the
            // list is touched, leaving both collections unchanged.
            iLookup.Add(aKey, aValue);
            iMembers.Add(new KeyValuePair<string, JsonValue>(aKey, aValue));
        }

        public void Add(string aKey, string aValue)
        {
            Add(aKey, new JsonString(aValue));
        }

        public void Add(string aKey, long aValue)
        {
            Add(aKey, new JsonInteger(aValue));
        }

        public void Add(string aKey, bool aValue)
        {
            Add(aKey, new JsonBool(aValue));
        }

        public long GetIntegerValue(string aKey)
        {
            // A missing key yields null and then a NullReferenceException on Value; a member of
            // another type, such as a JsonDouble, throws InvalidCastException.
            return ((JsonInteger)this[aKey]).Value;
        }

        public string GetStringValue(string aKey)
        {
            // Same rules as GetIntegerValue: a missing key or a non-string member throws.
            return ((JsonString)this[aKey]).Value;
        }

        public override string Serialise()
        {
            // Members come out in insertion order, not sorted: adding b and then a writes b's
            // member first.
            return "{" + string.Join(",", iMembers.Select(m => m.Key.EncodeJsonString() + ":" + m.Value.Serialise())) + "}";
        }

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator()
        {
            return iMembers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

/*
 * A JSON array that keeps its values in a list in insertion order; Serialise joins each element's
 * own serialised text with commas inside square brackets, so nested values serialise recursively.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    public class JsonArray : JsonValue, IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> iValues;

        public JsonArray()
        {
            iValues = new List<JsonValue>();
        }

        public JsonArray(IEnumerable<JsonValue> aValues)
        {
            // Copies the sequence into a new list, so later changes to aValues do not reach this
            // array.
            iValues = new List<JsonValue>(aValues);
        }

        public void Add(JsonValue aValue)
        {
            iValues.Add(aValue);
        }

        /// <summary>
        /// Shorthand that wraps the text in a JsonString.
        /// </summary>
        public void Add(string aValue)
        {
            iValues.Add(new JsonString(aValue));
        }

        public override string Serialise()
        {
            // An empty array gives "[]"; one holding 1 and true gives "[1,true]".
            return "[" + string.Join(",", iValues.Select(v => v.Serialise())) + "]";
        }

        public IEnumerator<JsonValue> GetEnumerator()
        {
            return iValues.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

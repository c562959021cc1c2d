/*
 * Wraps a query string as read-only key lookups. Lri.ParseQuery parses it once, in the
 * constructor, and every later lookup reads that dictionary.
 */
using System.Collections.Generic;

using CyreTro.Os.App;

namespace CyreTro.Runner.Framework
{
    public class QueryOptions : IQueryOptions
    {
        private readonly IDictionary<string, string> iValues;

        /// <summary>
        /// aQuery is URL encoded, without the leading '?'.
        /// </summary>
        public QueryOptions(string aQuery)
        {
            iValues = Lri.ParseQuery(aQuery);
        }

        public bool Contains(string aKey)
        {
            return iValues.ContainsKey(aKey);
        }

        /// <summary>
        /// A key that Contains rejects goes to the IDictionary indexer, which throws
        /// KeyNotFoundException, so call Contains first.
        /// </summary>
        public string this[string aKey]
        {
            get { return iValues[aKey]; }
        }
    }
}

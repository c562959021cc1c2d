using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Path segments and query of a request, relative to the handler that receives it.
    /// </summary>
    public interface ILri : IEnumerable<string>
    {
        /// <summary>
        /// The same query with the path less its first segment.
        /// </summary>
        ILri Pop();

        /// <summary>
        /// The query value, or null when the key is absent.
        /// </summary>
        string this[string aQueryKey] { get; }

        string FullPathAndQuery();
    }

    public class Lri : ILri
    {
        private readonly string[] iPath;
        private readonly IDictionary<string, string> iQuery;

        public Lri(IEnumerable<string> aPath, IDictionary<string, string> aQuery)
        {
            iPath = aPath.ToArray();
            iQuery = aQuery;
        }

        public ILri Pop()
        {
            return new Lri(iPath.Skip(1), iQuery);
        }

        public string this[string aQueryKey]
        {
            get
            {
                string value;
                iQuery.TryGetValue(aQueryKey, out value);
                return value;
            }
        }

        public string FullPathAndQuery()
        {
            string path = "/" + string.Join("/", iPath);
            if (iQuery.Count == 0)
            {
                return path;
            }
            return path + "?" + string.Join("&", iQuery.Select(kvp => Uri.EscapeDataString(kvp.Key) + "=" + Uri.EscapeDataString(kvp.Value)));
        }

        public IEnumerator<string> GetEnumerator()
        {
            return ((IEnumerable<string>)iPath).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Parses "a=1&amp;b=x%20y" (no leading '?') into decoded keys and values; a later
        /// duplicate key wins. A null query gives an empty dictionary.
        /// </summary>
        public static IDictionary<string, string> ParseQuery(string aQuery)
        {
            var query = new Dictionary<string, string>();
            if (aQuery == null)
            {
                return query;
            }
            foreach (string pair in aQuery.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
                query[Decode(key)] = Decode(value);
            }
            return query;
        }

        /// <summary>
        /// Splits "/a/b%20c/" into its decoded, non-empty segments.
        /// </summary>
        public static IEnumerable<string> ParsePath(string aPath)
        {
            return aPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Decode).ToList();
        }

        private static string Decode(string aValue)
        {
            return Uri.UnescapeDataString(aValue.Replace('+', ' '));
        }
    }
}

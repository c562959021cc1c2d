/*
 * Holds one or more strings for a tag in its own list copied at construction; Value is the first
 * of them, or null when built from an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    public class MediaValue : IMediaValue
    {
        private readonly List<string> iValues;

        public MediaValue(string aValue)
        {
            iValues = new List<string> { aValue };
        }

        public MediaValue(IEnumerable<string> aValues)
        {
            iValues = new List<string>(aValues);
        }

        public string Value
        {
            get { return iValues.FirstOrDefault(); }
        }

        public IEnumerable<string> Values
        {
            get { return iValues; }
        }
    }
}

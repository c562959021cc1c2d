/*
 * Maps tags to values in a dictionary, while a list records each tag's first insertion so
 * enumeration follows that order. Both Add overloads end in Add(ITag, IMediaValue), the only
 * writer of either collection.
 */
using System.Collections;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Keeps the pairs in the order they were added. Adding a string under a tag already present
    /// appends it to that tag's values; adding a value replaces it.
    /// </summary>
    public class MediaMetadata : IMediaMetadata
    {
        private readonly List<ITag> iOrder = new List<ITag>();
        private readonly Dictionary<ITag, IMediaValue> iValues = new Dictionary<ITag, IMediaValue>();

        public MediaMetadata()
        {
        }

        public MediaMetadata(IMediaMetadata aMetadata)
        {
            // Copies through Add, so each source pair is stored with its values as given.
            foreach (var pair in aMetadata)
            {
                Add(pair.Key, pair.Value);
            }
        }

        public void Add(ITag aTag, IMediaValue aValue)
        {
            // Only a new tag joins the order list; replacing a value keeps the tag at its first
            // position.
            if (!iValues.ContainsKey(aTag))
            {
                iOrder.Add(aTag);
            }
            iValues[aTag] = aValue;
        }

        public void Add(ITag aTag, string aValue)
        {
            IMediaValue value;
            if (iValues.TryGetValue(aTag, out value))
            {
                // Builds a new MediaValue from a copy of the old values plus aValue: adding "x"
                // then "y" under one tag yields [x, y], and the earlier MediaValue object is left
                // as it was.
                Add(aTag, new MediaValue(new List<string>(value.Values) { aValue }));
            }
            else
            {
                Add(aTag, new MediaValue(aValue));
            }
        }

        public IMediaValue this[ITag aTag]
        {
            get
            {
                IMediaValue value;
                // A missing tag leaves value null, which is returned.
                iValues.TryGetValue(aTag, out value);
                return value;
            }
        }

        public IEnumerator<KeyValuePair<ITag, IMediaValue>> GetEnumerator()
        {
            foreach (var tag in iOrder)
            {
                yield return new KeyValuePair<ITag, IMediaValue>(tag, iValues[tag]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

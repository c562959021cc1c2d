/*
 * Keeps items by integer index in a dictionary. When a new index would go past the size limit, it
 * drops every entry instead of evicting one. AddRange feeds each item through Add, so a batch can
 * trigger that reset partway through and keep only its later items.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Holds at most aMaxSize items; adding one more first empties the cache.
    /// </summary>
    public class DictionaryBackedContentCache<T> : IContentCache<T>
    {
        private readonly int iMaxSize;
        private readonly Dictionary<Int32, T> iItems;

        public DictionaryBackedContentCache(int aMaxSize)
        {
            iMaxSize = aMaxSize;
            iItems = new Dictionary<Int32, T>();
        }

        public void Clear()
        {
            iItems.Clear();
        }

        public void Add(Int32 aIndex, T aObject)
        {
            // Example with aMaxSize 2 holding indices 5 and 6: adding index 6 again only replaces
            // its value, but adding 7 clears both and leaves only 7.
            if (iItems.Count >= iMaxSize && !iItems.ContainsKey(aIndex))
            {
                iItems.Clear();
            }
            iItems[aIndex] = aObject;
        }

        public void AddRange(Int32 aStartIndex, IList<T> aObjects)
        {
            for (int i = 0; i < aObjects.Count; i++)
            {
                Add(aStartIndex + i, aObjects[i]);
            }
        }

        public void Remove(Int32 aIndex)
        {
            iItems.Remove(aIndex);
        }

        public bool TryGet(Int32 aIndex, out T aObject)
        {
            return iItems.TryGetValue(aIndex, out aObject);
        }
    }
}

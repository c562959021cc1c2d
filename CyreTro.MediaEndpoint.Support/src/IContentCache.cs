/*
 * Index-keyed item cache; AddRange stores a list from a start index, and TryGet reports a hit
 * through its bool result.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IContentCache<T>
    {
        void Clear();
        void Add(Int32 aIndex, T aObject);
        void AddRange(Int32 aStartIndex, IList<T> aObjects);
        void Remove(Int32 aIndex);
        bool TryGet(Int32 aIndex, out T aObject); 
    }
}

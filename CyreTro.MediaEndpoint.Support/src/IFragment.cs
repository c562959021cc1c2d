/*
 * A run of items together with the index where the run starts; covariant in T.
 */
using System.Collections.Generic;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IFragment<out T>
    {
        uint Index { get; }
        IEnumerable<T> Data { get; }
    }
}

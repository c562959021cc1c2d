using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The items read from a snapshot, starting at Index.
    /// </summary>
    public interface IWatchableFragment<T>
    {
        uint Index { get; }
        IEnumerable<T> Data { get; }
    }
}

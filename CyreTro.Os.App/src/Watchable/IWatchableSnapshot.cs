using System;
using System.Collections.Generic;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// An immutable paged view of Total items; a change comes as a new snapshot.
    /// </summary>
    public interface IWatchableSnapshot<T>
    {
        uint Total { get; }

        /// <summary>
        /// Alphabet index positions, or null.
        /// </summary>
        IEnumerable<uint> Alpha { get; }

        /// <summary>
        /// Calls back with the items from aIndex on, unless the read is cancelled first.
        /// </summary>
        void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<T>> aCallback);
    }
}

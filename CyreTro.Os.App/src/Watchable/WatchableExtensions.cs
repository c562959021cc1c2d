using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    public static class WatchableExtensions
    {
        /// <summary>
        /// The action fires once on creation and again on every change, until the result is disposed.
        /// </summary>
        public static IDisposable CreateWatcher<T>(this IWatchable<T> aWatchable, Action<T> aAction)
        {
            return new Watcher<T>(aWatchable, aAction);
        }

        public static uint ElementCount<T>(this IEnumerable<T> aItems)
        {
            return (uint)aItems.Count();
        }
    }
}

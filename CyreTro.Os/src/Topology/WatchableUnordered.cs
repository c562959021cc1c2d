/*
 * Keeps items and watchers in plain lists with no locking. The thread is only passed through
 * Assert, Schedule and Execute, so Add, Remove and the watcher methods must already run on it.
 * Every notification loops over a copy of the watchers, so a watcher may add or remove watchers
 * inside a callback.
 */
using System;
using System.Collections.Generic;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// An unordered set on a watchable thread: AddWatcher opens the watcher, adds each item and
    /// marks it initialised; Add and Remove tell every watcher.
    /// </summary>
    internal class WatchableUnordered<T> : IWatchableUnordered<T>, IDisposable
    {
        private readonly IWatchableThread iThread;
        /// <summary>
        /// Add does not check for duplicates, so an item added twice is listed twice, and Remove
        /// deletes one occurrence.
        /// </summary>
        private readonly List<T> iItems;
        private readonly List<IUnorderedWatcher<T>> iWatchers;

        public WatchableUnordered(IWatchableThread aThread)
        {
            iThread = aThread;
            iItems = new List<T>();
            iWatchers = new List<IUnorderedWatcher<T>>();
        }

        public IEnumerable<T> Values
        {
            // Returns a copy, so the caller can enumerate while the set changes.
            get { return iItems.ToArray(); }
        }

        public void Add(T aItem)
        {
            iItems.Add(aItem);
            foreach (var watcher in iWatchers.ToArray())
            {
                watcher.UnorderedAdd(aItem);
            }
        }

        public void Remove(T aItem)
        {
            // Watchers are told only when the item was present; TopologyNetwork relies on this
            // while suspended.
            if (iItems.Remove(aItem))
            {
                foreach (var watcher in iWatchers.ToArray())
                {
                    watcher.UnorderedRemove(aItem);
                }
            }
        }

        public void AddWatcher(IUnorderedWatcher<T> aWatcher)
        {
            // Registered before the replay, so an Add made during the replay reaches this watcher
            // through the Add loop rather than through the snapshot.
            iWatchers.Add(aWatcher);
            aWatcher.UnorderedOpen();
            foreach (var item in iItems.ToArray())
            {
                aWatcher.UnorderedAdd(item);
            }
            aWatcher.UnorderedInitialised();
        }

        public void RemoveWatcher(IUnorderedWatcher<T> aWatcher)
        {
            // UnorderedClose is called only for a watcher that was registered.
            if (iWatchers.Remove(aWatcher))
            {
                aWatcher.UnorderedClose();
            }
        }

        public void Assert()
        {
            iThread.Assert();
        }

        public void Schedule(Action aAction)
        {
            iThread.Schedule(aAction);
        }

        public void Execute(Action aAction)
        {
            iThread.Execute(aAction);
        }

        public void Dispose()
        {
            // Drops the watchers without calling UnorderedClose; the items stay.
            iWatchers.Clear();
        }
    }
}

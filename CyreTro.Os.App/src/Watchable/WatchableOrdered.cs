/*
 * Keeps a list of items and a list of ordered watchers, and reports each change with the index it
 * had at that moment. A mutation changes the list first and then calls every watcher, so a watcher
 * reading Values sees the new state. AddWatcher replays the current contents as adds from index 0,
 * between OrderedOpen and OrderedInitialised, and RemoveWatcher ends with OrderedClose. The thread
 * members only forward to the thread passed in, and the class takes no lock of its own.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// An ordered list on a watchable thread. Values already holds a change when watchers hear of it.
    /// </summary>
    public class WatchableOrdered<T> : IWatchableOrdered<T>, IDisposable
    {
        protected IWatchableThread iWatchableThread;
        private readonly List<T> iItems;
        private readonly List<IOrderedWatcher<T>> iWatchers;

        public WatchableOrdered(IWatchableThread aThread)
        {
            iWatchableThread = aThread;
            iItems = new List<T>();
            iWatchers = new List<IOrderedWatcher<T>>();
        }

        public IEnumerable<T> Values
        {
            // A copy is returned, so a caller can enumerate it while watchers or other calls
            // change the list.
            get { return iItems.ToArray(); }
        }

        /// <summary>
        /// Inserts the item at aIndex.
        /// </summary>
        public void Add(T aItem, uint aIndex)
        {
            // List.Insert accepts any index from 0 up to Count. With three items, index 3 appends
            // and index 4 throws ArgumentOutOfRangeException before any watcher is called.
            iItems.Insert((int)aIndex, aItem);
            Notify(w => w.OrderedAdd(aItem, aIndex));
        }

        public void Remove(T aItem)
        {
            // IndexOf uses default equality and finds the first match, so with duplicate items the
            // earliest one is removed and its index is reported.
            int index = iItems.IndexOf(aItem);
            Do.Assert(index >= 0);
            iItems.RemoveAt(index);
            // The index is the position the item held before removal, which is where a watcher
            // that mirrors the list still holds it.
            Notify(w => w.OrderedRemove(aItem, (uint)index));
        }

        /// <summary>
        /// Removes every item, last first, each with its own OrderedRemove.
        /// </summary>
        public void Clear()
        {
            // Removing from the end keeps every index still to be reported valid. For [a, b, c]
            // the watchers get c at 2, then b at 1, then a at 0.
            while (iItems.Count > 0)
            {
                int index = iItems.Count - 1;
                // item and index are declared inside the loop, so each notification captures its
                // own pair.
                T item = iItems[index];
                iItems.RemoveAt(index);
                Notify(w => w.OrderedRemove(item, (uint)index));
            }
        }

        public void AddWatcher(IOrderedWatcher<T> aWatcher)
        {
            iWatchers.Add(aWatcher);
            // The replay walks a copy, so a watcher that changes the list from OrderedAdd does not
            // break the loop.
            aWatcher.OrderedOpen();
            uint index = 0;
            foreach (T item in iItems.ToArray())
            {
                aWatcher.OrderedAdd(item, index++);
            }
            aWatcher.OrderedInitialised();
        }

        public void RemoveWatcher(IOrderedWatcher<T> aWatcher)
        {
            // OrderedClose is sent only when the watcher was present, so removing an unknown or
            // already removed watcher does nothing.
            if (iWatchers.Remove(aWatcher))
            {
                aWatcher.OrderedClose();
            }
        }

        public void Assert()
        {
            iWatchableThread.Assert();
        }

        public void Schedule(Action aAction)
        {
            iWatchableThread.Schedule(aAction);
        }

        public void Execute(Action aAction)
        {
            iWatchableThread.Execute(aAction);
        }

        public virtual void Dispose()
        {
            // Watchers are dropped without OrderedClose.
            iWatchers.Clear();
        }

        private void Notify(Action<IOrderedWatcher<T>> aCall)
        {
            // A copy is walked so a watcher can add or remove watchers during its call. The
            // Contains check skips any watcher that was removed earlier in the same round, and a
            // watcher added during the round is not told of this change.
            foreach (IOrderedWatcher<T> watcher in iWatchers.ToArray())
            {
                if (iWatchers.Contains(watcher))
                {
                    aCall(watcher);
                }
            }
        }
    }
}

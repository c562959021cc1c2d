/*
 * Holds one value and a list of watchers guarded by a lock. AddWatcher opens each watcher with the
 * current value; Update stores the new value and calls each listed watcher with the new and
 * previous values; Dispose empties the list. Assert, Schedule and Execute pass straight to the
 * wrapped thread.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A value on a watchable thread. It is also that thread, and stays usable as one after it
    /// has been disposed.
    /// </summary>
    public class Watchable<T> : IWatchable<T>, IWatchableThread, IDisposable
    {
        private readonly IWatchableThread iThread;
        private readonly string iId;
        private readonly object iLock;
        private readonly List<IWatcher<T>> iWatchers;
        private T iValue;

        public Watchable(IWatchableThread aThread, string aId, T aValue)
        {
            iThread = aThread;
            iId = aId;
            iValue = aValue;
            iLock = new object();
            iWatchers = new List<IWatcher<T>>();
        }

        public string Id
        {
            get { return iId; }
        }

        public T Value
        {
            get { return iValue; }
        }

        public void AddWatcher(IWatcher<T> aWatcher)
        {
            lock (iLock)
            {
                iWatchers.Add(aWatcher);
            }
            // Called outside the lock, so the watcher's code runs without holding it.
            aWatcher.ItemOpen(iId, iValue);
        }

        public void RemoveWatcher(IWatcher<T> aWatcher)
        {
            bool removed;
            lock (iLock)
            {
                removed = iWatchers.Remove(aWatcher);
            }
            if (removed)
            {
                // Only a watcher that was actually in the list is closed; removing an unknown
                // watcher, or removing one twice, closes nothing.
                aWatcher.ItemClose(iId, iValue);
            }
        }

        /// <summary>
        /// Sets the value and updates every watcher, even when the value is unchanged. A watcher
        /// removed by an earlier watcher's callback is not called.
        /// </summary>
        public void Update(T aValue)
        {
            T previous = iValue;
            IWatcher<T>[] watchers;
            lock (iLock)
            {
                iValue = aValue;
                // The loop walks a copy, so callbacks may add or remove watchers; a watcher added
                // during the loop gets no call from this Update.
                watchers = iWatchers.ToArray();
            }
            foreach (IWatcher<T> watcher in watchers)
            {
                bool present;
                lock (iLock)
                {
                    present = iWatchers.Contains(watcher);
                }
                if (present)
                {
                    // Each watcher gets this call's values. With the value at 1, Update(2) sends
                    // (2, 1). If a callback calls Update(3), the remaining watchers get (3, 2)
                    // first and then the outer (2, 1).
                    watcher.ItemUpdate(iId, aValue, previous);
                }
            }
        }

        public void Dispose()
        {
            lock (iLock)
            {
                // Watchers get no ItemClose here. A later Update still stores its value but
                // reaches no one.
                iWatchers.Clear();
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
    }
}

using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    /// <summary>
    /// Public face of the scheduler; all queueing state lives in Impl, which is what the created
    /// image controls receive.
    /// </summary>
    public class CoreImageScheduler : IImageScheduler
    {
        private readonly Impl iImpl;
        /// <summary>
        /// Factory for image controls, given the inner scheduler so each control can queue its own
        /// URI changes and report completions.
        /// </summary>
        private readonly Func<ICoreImageScheduler, String, CoreScheduledImage> iCreateControl;

        public CoreImageScheduler(Func<ICoreImageScheduler, string, CoreScheduledImage> aCreateControl, ITimerFactory aTimerFactory)
        {
            iImpl = new Impl(aTimerFactory);
            iCreateControl = aCreateControl;
        }

        public IObservableImageControl CreateImage(string aUri)
        {
            return iCreateControl(iImpl, aUri);
        }

        public bool EnableRequests
        {
            get { return iImpl.EnableRequests; }
            set { iImpl.EnableRequests = value; }
        }

        public int MaxRequests
        {
            get { return iImpl.MaxRequests; }
            set { iImpl.MaxRequests = value; }
        }

        public TimeSpan SleepPeriod 
        { 
            get { return iImpl.SleepPeriod; }
            set { iImpl.SleepPeriod = value; }
        }

        public void Dispose()
        {
            iImpl.Dispose();
        }

        /// <summary>
        /// Pairs a queued value with the control id used to find and replace it.
        /// </summary>
        private class LoadQueueEntry<T>
        {
            public LoadQueueEntry(T aValue, String aId)
            {
                Value = aValue;
                Id = aId;
            }

            public T Value { get; private set; }
            public String Id { get; private set; }

        }

        /// <summary>
        /// FIFO queue with removal by id in constant time: the dictionary maps each id to its list
        /// node, so both must always be updated together.
        /// </summary>
        private class LoadQueue<T>
        {
            private readonly LinkedList<LoadQueueEntry<T>> iList = new LinkedList<LoadQueueEntry<T>>();
            private readonly Dictionary<String, LinkedListNode<LoadQueueEntry<T>>> iEntriesById = new Dictionary<String, LinkedListNode<LoadQueueEntry<T>>>();
 
            /// <summary>
            /// Default constructor.
            /// </summary>
            public LoadQueue()
            {
            }

            /// <summary>
            /// Remove entry from queue corresponding to given id.
            /// 
            /// Exceptions: None.
            /// </summary>
            /// <param name="aId"> Id corresponding to entry to remove to queue. </param>
            public bool Remove(String aId)
            {
                LinkedListNode<LoadQueueEntry<T>> entry;
                if (!iEntriesById.TryGetValue(aId, out entry)) return false;

                iEntriesById.Remove(aId);
                iList.Remove(entry);

                return true;
            }

            /// <summary>
            /// Add an entry to the back of the queue.
            /// </summary>
            /// <exception cref="ArgumentException"> Thrown if an entry with the same Id exists in the queue. Remove it first if you want to update it. </exception>
            public void Enqueue(LoadQueueEntry<T> aEntry)
            {
                // Ids must be unique; callers that replace an entry remove the old one first.
                if (iEntriesById.ContainsKey(aEntry.Id)) throw new ArgumentException("Key collision");

                LinkedListNode<LoadQueueEntry<T>> node = iList.AddLast(aEntry);
                iEntriesById[aEntry.Id] = node;
            }

            /// <summary>
            /// Remove the frontmost entry from queue and return it.
            ///
            /// Exceptions: None.
            /// </summary>
            /// <param name="aEntry"> Frontmost entry in the queue. </param>
            /// <returns> true: Item successfully dequeued.
            /// false: Queue is empty. </returns>
            public bool TryDequeue(out LoadQueueEntry<T> aEntry)
            {
                if (iList.Count == 0)
                {
                    aEntry = null;
                    return false;
                }

                LinkedListNode<LoadQueueEntry<T>> node = iList.First;
                // Drop the id mapping before unlinking the node so the dictionary never points at
                // a detached node.
                iEntriesById.Remove(node.Value.Id);
                aEntry = node.Value;
                iList.RemoveFirst();

                return true;
            }

            /// <summary>
            /// Return number of items in queue.
            /// 
            /// Exceptions: None.
            /// </summary>
            /// <returns> Number of items in queue. </returns>
            public int Count { get { return iList.Count; } }
        }

        /// <summary>
        /// Single-threaded by design: counters and queue carry no locking, so every call, including
        /// the timer callback, is expected on the same thread.
        /// </summary>
        private class Impl : ICoreImageScheduler
        {
            private readonly LoadQueue<Func<bool>> iQueue;
            /// <summary>
            /// Loads started and not yet reported complete; never above MaxRequests once the
            /// service loop runs.
            /// </summary>
            private int iOutstandingRequests;
            private int iMaxRequests;
            private readonly IWatchableThreadTimer iTimer;
            private DateTime iLastRequest;
            private bool iEnableRequests;
            private bool iDisposed;
            /// <summary>
            /// Zero means requests may start back to back with no spacing.
            /// </summary>
            private TimeSpan iSleepPeriod = TimeSpan.FromMilliseconds(0);

            public Impl(ITimerFactory aTimerFactory)
            {
                iEnableRequests = true;
                // The timer fires ServiceQueue again once the sleep period has passed, picking up
                // work that was held back.
                iTimer = aTimerFactory.CreateWatchableThreadTimer(ServiceQueue);
                iMaxRequests = 4;
                iQueue = new LoadQueue<Func<bool>>();
                // MinValue ensures the first request is never delayed by the sleep period.
                iLastRequest = DateTime.MinValue;
            }

            public int MaxRequests 
            {
                get 
                {
                    CheckDisposed();
                    return iMaxRequests;
                }
                set
                {
                    CheckDisposed();
                    iMaxRequests = value;
                    // Raising the limit may let queued requests start right away.
                    ServiceQueue();
                }
            }

            public bool EnableRequests 
            {
                get
                {
                    CheckDisposed();
                    return iEnableRequests;
                }
                set 
                {
                    CheckDisposed();
                    iEnableRequests = value;
                    // Re-enabling drains whatever was queued while requests were off.
                    ServiceQueue();
                }
            }

            public TimeSpan SleepPeriod 
            { 
                get
                {
                    CheckDisposed();
                    return iSleepPeriod;
                }
                set 
                {
                    CheckDisposed();
                    // Only a shorter sleep can make a held-back request due earlier, so only then
                    // is the queue serviced again.
                    bool reschedule = value < SleepPeriod; // If we're lengthening the sleep, no need to rescedule. Makes no difference for queue behaviour.
                    iSleepPeriod = value;

                    if (reschedule) ServiceQueue();
                }
            }
        
            public void HandleLoadComplete(string aUri)
            {
                CheckDisposed();
                // Freeing a slot may let the next queued request start.
                iOutstandingRequests--;
                Do.Assert(iOutstandingRequests >= 0);
                ServiceQueue();
            }

            /// <summary>
            /// A control keeps at most one pending change: a newer request replaces the old one and
            /// moves to the back of the queue.
            /// </summary>
            public void ScheduleUriChange(string aControlId, Func<bool> aCompleteRequest)
            {
                CheckDisposed();
                // Remove corresponding request from the queue
                iQueue.Remove(aControlId);

                // Add request to the back of the queue
                iQueue.Enqueue(new LoadQueueEntry<Func<bool>>(aCompleteRequest, aControlId));
                ServiceQueue();
            }

            public void CancelUriChange(string aControlId)
            {
                CheckDisposed();
                // Only a pending request is removed; a load already started still counts until
                // HandleLoadComplete.
                iQueue.Remove(aControlId);
            }
            
            /// <summary>
            /// Starts queued requests while slots are free and the sleep gap has elapsed. With
            /// MaxRequests 4 and a 100 ms sleep, at most one request starts per 100 ms and no more
            /// than four run at once.
            /// </summary>
            private void ServiceQueue()
            {
                // While disabled, requests stay queued and no timer is set.
                if (!EnableRequests) return;

                // Time is read once, so every request started in this pass gets the same
                // timestamp.
                DateTime now = iTimer.TimeSource.GetTime();
                while (iOutstandingRequests < MaxRequests)
                {
                    // abort queue processing if the sleep period since the last request has not yet elapsed
                    if (iLastRequest + iSleepPeriod > now) break;

                    LoadQueueEntry<Func<bool>> entry;
                    if (!iQueue.TryDequeue(out entry)) break;

                    Func<bool> changeUri = entry.Value;
                    // A request that declines to start is dropped and does not use up a slot or
                    // reset the gap.
                    if (changeUri())
                    {
                        ++iOutstandingRequests;
                        iLastRequest = now;
                    }
                }

                // A timer is needed only when the loop stopped for the sleep gap; if all slots are
                // busy, the next HandleLoadComplete resumes the queue.
                if (iQueue.Count > 0 && iOutstandingRequests < MaxRequests)
                {
                    /* Queue processing halted but there's more work to do. Schedule to next time allowed.
                     * Avoid setting every logic cycle and resetting timer multiple times unnecessarily by waiting until now until
                     * all LoadComplete handlers have returned and all new requests have been processed.*/ 
                    iTimer.Schedule(iLastRequest + iSleepPeriod);
                }
            }

            private void CheckDisposed()
            {
                if (iDisposed)
                {
                    throw new ObjectDisposedException("CoreImageScheduler");
                }
            }

            /// <summary>
            /// Repeat calls do nothing; after the first, every other member throws
            /// ObjectDisposedException.
            /// </summary>
            public void Dispose()
            {
                if (iDisposed) return;
                iDisposed = true;
                iTimer.Dispose();
            }
        }
    }
}

/*
 * Exercises the watchable library's watchers, bindings, ordered lists, single-thread dispatcher,
 * timers and two signal moderators. Each test gets its own WatchableThread built with a do-nothing
 * callback. Watchers write every call as a short string into a Recorder log, and the asserts
 * compare whole sequences, so both order and count matter. The timing tests check sleeps against
 * generous bounds rather than exact instants.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyreTro.Os.App;
using Xunit;

namespace Tests
{
    public class WatchableTests
    {
        /// <summary>
        /// Implements both watcher interfaces so one class can watch the int value and the string
        /// list. Fields are public so a test can read the log and hook in behaviour.
        /// </summary>
        private class Recorder : IWatcher<int>, IOrderedWatcher<string>
        {
            public readonly List<string> Log = new List<string>();
            /// <summary>
            /// Runs after the update is logged, so a test can act from inside a callback.
            /// </summary>
            public Action OnUpdate;

            public void ItemOpen(string aId, int aValue) { Log.Add("open " + aId + " " + aValue); }
            public void ItemUpdate(string aId, int aValue, int aPrevious) { Log.Add("update " + aValue + " " + aPrevious); if (OnUpdate != null) OnUpdate(); }
            public void ItemClose(string aId, int aValue) { Log.Add("close " + aValue); }
            public void OrderedOpen() { Log.Add("open"); }
            public void OrderedInitialised() { Log.Add("init"); }
            public void OrderedClose() { Log.Add("close"); }
            public void OrderedAdd(string aItem, uint aIndex) { Log.Add("add " + aItem + " " + aIndex); }
            public void OrderedMove(string aItem, uint aFrom, uint aTo) { Log.Add("move"); }
            public void OrderedRemove(string aItem, uint aIndex) { Log.Add("remove " + aItem + " " + aIndex); }
        }

        [Fact]
        public void WatcherIsOpenedAtOnceThenUpdatedThenClosed()
        {
            using (var thread = new WatchableThread(e => { }))
            {
                var watchable = new Watchable<int>(thread, "x", 1);
                var first = new Recorder();
                var second = new Recorder();
                // The first watcher removes the second during an update: the second hears no more.
                first.OnUpdate = () => watchable.RemoveWatcher(second);
                watchable.AddWatcher(first);
                watchable.AddWatcher(second);
                watchable.Update(2);
                watchable.Update(2);
                watchable.RemoveWatcher(first);
                watchable.Update(3);
                Assert.Equal(new[] { "open x 1", "update 2 1", "update 2 2", "close 2" }, first.Log);
                Assert.Equal(new[] { "open x 1", "close 2" }, second.Log);
            }
        }

        [Fact]
        public void BindingDisposedInItsOwnActionStopsThere()
        {
            using (var thread = new WatchableThread(e => { }))
            {
                var watchable = new Watchable<int>(thread, "x", 1);
                var seen = new List<int>();
                Binding<int> binding = null;
                binding = new Binding<int>(watchable, v => { seen.Add(v); if (v == 2) binding.Dispose(); });
                watchable.Update(2);
                watchable.Update(3);
                binding.Dispose();
                Assert.Equal(new[] { 1, 2 }, seen);
            }
        }

        [Fact]
        public void OrderedWatcherGetsItemsAtTheirIndex()
        {
            using (var thread = new WatchableThread(e => { }))
            {
                var list = new WatchableOrdered<string>(thread);
                list.Add("b", 0);
                list.Add("a", 0);
                var watcher = new Recorder();
                list.AddWatcher(watcher);
                list.Add("c", 1);
                Assert.Equal(new[] { "a", "c", "b" }, list.Values);
                list.Remove("c");
                list.Clear();
                list.RemoveWatcher(watcher);
                Assert.Equal(new[] { "open", "add a 0", "add b 1", "init", "add c 1", "remove c 1", "remove b 1", "remove a 0", "close" }, watcher.Log);
            }
        }

        [Fact]
        public void ExecuteRunsInlineOnItsThreadAndScheduleAlwaysQueues()
        {
            var order = new List<string>();
            var thread = new WatchableThread(e => { });
            using (var done = new ManualResetEventSlim())
            {
                thread.Schedule(() =>
                {
                    thread.Schedule(() => { order.Add("scheduled"); done.Set(); });
                    // A queue-and-wait Execute would deadlock here.
                    thread.Execute(() => order.Add("nested execute"));
                    order.Add("end of outer");
                });
                Assert.True(done.Wait(5000));
                Assert.Throws<InvalidOperationException>(() => thread.Assert());
                thread.Execute(() => { thread.Assert(); order.Add("execute from outside"); });
            }
            thread.Dispose();
            Assert.Equal(new[] { "nested execute", "end of outer", "scheduled", "execute from outside" }, order);
        }

        [Fact]
        public void WatchableTimerFiresOnTheThreadAndCancelStopsIt()
        {
            using (var thread = new WatchableThread(e => { }))
            using (var fired = new ManualResetEventSlim())
            {
                int cancelledRuns = 0;
                var cancelled = new WatchableTimer(thread, () => cancelledRuns++);
                cancelled.FireIn(50);
                cancelled.Cancel();
                WatchableTimer timer = null;
                timer = new WatchableTimer(thread, () => { thread.Assert(); timer.Dispose(); fired.Set(); });
                timer.FireIn(100);
                Assert.True(fired.Wait(5000));
                // Sleeping past the cancelled due time, then passing an empty Execute through the
                // thread, leaves time for any stray run before the count is read.
                Thread.Sleep(100);
                thread.Execute(() => { });
                Assert.Equal(0, cancelledRuns);
            }
        }

        [Fact]
        public void WaitUntilQuietRunsOnceAfterTheBurstStops()
        {
            int runs = 0;
            using (var moderator = new ModeratorWaitUntilQuiet(600, () => Interlocked.Increment(ref runs)))
            {
                for (int i = 0; i < 16; i++)
                {
                    moderator.Signal();
                    Thread.Sleep(50);
                }
                // The burst lasted longer than the timeout, but each Signal restarted the wait.
                Assert.Equal(0, Volatile.Read(ref runs));
                Thread.Sleep(1500);
                Assert.Equal(1, Volatile.Read(ref runs));
            }
        }

        [Fact]
        public void MaxRateRunsDuringABurstButNoFasterThanTheTimeout()
        {
            var runs = new List<DateTime>();
            using (var moderator = new ModeratorMaxRate(300, () => { lock (runs) runs.Add(DateTime.UtcNow); }))
            {
                DateTime end = DateTime.UtcNow.AddMilliseconds(1000);
                while (DateTime.UtcNow < end)
                {
                    moderator.Signal();
                    Thread.Sleep(20);
                }
                DateTime last = DateTime.UtcNow;
                Thread.Sleep(700);
                lock (runs)
                {
                    Assert.InRange(runs.Count, 2, 5);
                    for (int i = 1; i < runs.Count; i++)
                    {
                        // 280 rather than 300 leaves 20 ms of slack.
                        Assert.True((runs[i] - runs[i - 1]).TotalMilliseconds >= 280);
                    }
                    // The last Signal still gets a run after it.
                    Assert.True(runs[runs.Count - 1] >= last.AddMilliseconds(-40));
                }
            }
        }
    }
}

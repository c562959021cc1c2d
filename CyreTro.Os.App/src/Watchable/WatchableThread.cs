/*
 * Runs actions one at a time on a single background thread that takes them from a queue shared
 * under a lock, and Monitor pulses wake it when work arrives. Schedule queues an action and
 * returns. Execute queues a wrapper, blocks until the wrapper has run, and then rethrows any
 * exception it caught. Dispose only sets a flag and pulses. The loop keeps running until the queue
 * is empty and the flag is set, so work queued before Dispose still runs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A dedicated thread that runs queued actions in order. An exception from a scheduled action
    /// goes to the handler given at construction; one from an executed action goes back to the caller.
    /// Actions scheduled after Dispose are dropped.
    /// </summary>
    public class WatchableThread : IWatchableThread, IDisposable
    {
        private readonly Action<Exception> iUnhandledException;
        private readonly Queue<Action> iQueue;
        private readonly Thread iThread;
        private bool iDisposed;

        public WatchableThread(Action<Exception> aUnhandledException)
        {
            iUnhandledException = aUnhandledException;
            iQueue = new Queue<Action>();
            iThread = new Thread(Run);
            iThread.Name = "WatchableThread";
            // A background thread does not keep the process alive if Dispose is never called.
            iThread.IsBackground = true;
            iThread.Start();
        }

        public void Assert()
        {
            Do.Assert(Thread.CurrentThread == iThread, "Not on the watchable thread");
        }

        public void Schedule(Action aAction)
        {
            lock (iQueue)
            {
                if (!iDisposed)
                {
                    iQueue.Enqueue(aAction);
                    Monitor.Pulse(iQueue);
                }
            }
        }

        public void Execute(Action aAction)
        {
            // On the worker thread the action runs inline, because queueing it and waiting would
            // block the thread on itself forever.
            if (Thread.CurrentThread == iThread)
            {
                aAction();
                return;
            }
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                lock (iQueue)
                {
                    // The flag is tested under the same lock Run uses to decide to exit. An action
                    // queued here is therefore always seen and run before the thread ends.
                    if (iDisposed)
                    {
                        throw new ObjectDisposedException(GetType().Name);
                    }
                    iQueue.Enqueue(() =>
                    {
                        try
                        {
                            aAction();
                        }
                        catch (Exception e)
                        {
                            // The exception is kept in the captured local and read only after Wait
                            // returns. done is set in finally, so the caller wakes whether or not
                            // the action throws.
                            error = e;
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    Monitor.Pulse(iQueue);
                }
                done.Wait();
            }
            if (error != null)
            {
                // ExceptionDispatchInfo rethrows the exception with its original stack trace
                // rather than one starting here.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// Runs what is already queued, then ends the thread; waits for it unless called on it.
        /// </summary>
        public void Dispose()
        {
            lock (iQueue)
            {
                if (iDisposed)
                {
                    return;
                }
                iDisposed = true;
                // The pulse wakes a thread waiting on an empty queue so that it sees the flag and
                // exits.
                Monitor.Pulse(iQueue);
            }
            // A thread cannot Join itself, so Dispose called from an action returns at once and
            // the thread ends when that action finishes.
            if (Thread.CurrentThread != iThread)
            {
                iThread.Join();
            }
        }

        private void Run()
        {
            while (true)
            {
                Action action;
                lock (iQueue)
                {
                    // The condition is tested again after every wake, so a pulse that finds the
                    // queue already emptied sends the thread back to wait.
                    while (iQueue.Count == 0 && !iDisposed)
                    {
                        Monitor.Wait(iQueue);
                    }
                    // The thread exits only when the queue is empty. If Dispose is called while
                    // two actions are queued, both run first.
                    if (iQueue.Count == 0)
                    {
                        return;
                    }
                    action = iQueue.Dequeue();
                }
                try
                {
                    // The action runs outside the lock, so it can call Schedule or Dispose without
                    // blocking the thread.
                    action();
                }
                catch (Exception e)
                {
                    // A scheduled action's exception goes to the handler and the loop goes on to
                    // the next action.
                    iUnhandledException(e);
                }
            }
        }
    }
}

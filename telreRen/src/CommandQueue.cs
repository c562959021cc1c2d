/*
 * Runs batches of commands one batch at a time, in the order they were sent. Send turns each
 * command into a deferred Action through the constructor's handler, wraps the batch in a QueueItem
 * whose tasks form a chain, and enqueues it. ServiceQueue starts the head item only when no item
 * is current; that item's completion callback clears iCurrent and services the queue again. All
 * queue state is guarded by iLock, and Dispose cancels one token that every QueueItem links to, so
 * batches not yet run are cancelled.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace telreRen
{
    public sealed class CommandQueue : ICommandQueue
    {
        /// <summary>
        /// Once true, Send and Dispose assert, and ServiceQueue stops starting new items.
        /// </summary>
        private bool iDisposed;
        private readonly Queue<QueueItem> iCommandQueue;
        private readonly object iLock;
        /// <summary>
        /// The item whose chain is running, or null when idle; while it is non-null no second batch
        /// can start.
        /// </summary>
        private QueueItem iCurrent;
        /// <summary>
        /// Called under iLock in Send; the Action it returns runs later on a task.
        /// </summary>
        private readonly Func<ICommand, Action> iHandler;

        private readonly System.Threading.CancellationTokenSource iCancellationTokenSource;

        public CommandQueue(Func<ICommand, Action> aHandler)
        {
            iHandler = aHandler;
            iCommandQueue = new Queue<QueueItem>();
            iLock = new object();
            iDisposed = false;

            iCancellationTokenSource = new System.Threading.CancellationTokenSource();
        }

        public IEnumerable<Task> Send(IEnumerable<ICommand> aCommands)
        {
            lock (iLock)
            {
                Do.Assert(!iDisposed);

                var actions = new List<Action>();
                foreach (var command in aCommands)
                {
                    // Handlers are called in command order, so the Actions and the returned tasks
                    // line up index by index with aCommands: the task at index 1 belongs to the
                    // second command.
                    actions.Add(iHandler(command));
                }

                // QueueItem asserts there is at least one action, so an empty aCommands fails
                // here.
                var queueItem = new QueueItem(actions, iCancellationTokenSource.Token);
                var tasks = queueItem.Tasks;

                iCommandQueue.Enqueue(queueItem);
                // Called while already holding iLock; Monitor locks are reentrant, so the nested
                // lock in ServiceQueue does not block. If another batch is running, this item
                // waits in the queue.
                ServiceQueue();

                // Returned before the tasks have necessarily started; callers observe each
                // command's outcome through its task.
                return tasks;
            }
        }

        private void ServiceQueue()
        {
            lock (iLock)
            {
                if (!iDisposed)
                {
                    if (iCurrent == null)
                    {
                        if (iCommandQueue.Count > 0)
                        {
                            iCurrent = iCommandQueue.Dequeue();

                            // ensure none of the tasks are currently running
                            foreach (var task in iCurrent.Tasks)
                            {
                                // Freshly built tasks are Created (the first) or
                                // WaitingForActivation (the continuations), so a running or
                                // finished state means the item was started twice.
                                Do.Assert(task.Status != TaskStatus.Running
                                    && task.Status != TaskStatus.WaitingToRun
                                    && task.Status != TaskStatus.RanToCompletion);
                            }

                            // kick off the run
                            iCurrent.Start(() =>
                            {
                                // we've completed this run, clear the current and service the queue again
                                lock (iLock)
                                {
                                    iCurrent = null;
                                    // Without this call, items enqueued while a batch ran would
                                    // wait until the next Send.
                                    ServiceQueue();
                                }

                                return;
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels queued items and any not-yet-run tasks of the current one; an Action already
        /// running gets no token and runs on. ServiceQueue checks iDisposed, so queued items are
        /// never started afterwards.
        /// </summary>
        public void Dispose()
        {
            lock (iLock)
            {
                Do.Assert(!iDisposed);

                iDisposed = true;

                // Cancel pending tasks
                iCancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Manages a list of Tasks
        /// </summary>
        /// <remarks>The nature of creating Tasks here means that this class really isn't
        /// reusable, but hidden as it is within the queue its usage is restricted to exactly one
        /// use only</remarks>
        private sealed class QueueItem
        {
            /// <summary>
            /// Linked with the queue's token below, so either source can cancel this item's tasks.
            /// </summary>
            private readonly CancellationTokenSource iCancellationTokenSource;
            private readonly List<Task> iTasks;
            private bool iDisposed;

            public QueueItem(IEnumerable<Action> aActions, CancellationToken aCancellationToken)
            {
                Do.Assert(aActions != null && aActions.Count() > 0);

                iCancellationTokenSource = new CancellationTokenSource();
                var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                    iCancellationTokenSource.Token,
                    aCancellationToken);

                iTasks = new List<Task>();

                Task previous = null;

                foreach (var action in aActions)
                {
                    // Only the first action has no previous task; every later one continues the chain.
                    if (previous == null)
                    {
                        previous = new Task(action, cancellationTokenSource.Token);
                        iTasks.Add(previous);
                    }
                    else
                    {
                        Do.Assert(previous != null);

                        // OnlyOnRanToCompletion stops the chain at the first fault or
                        // cancellation: with three actions, if the first throws, the second and
                        // third tasks end Canceled and never run their actions.
                        previous = previous.ContinueWith(t => action(), cancellationTokenSource.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
                        iTasks.Add(previous);
                    }
                }

                // Release the linked source once the whole chain has finished.
                previous.ContinueWith(t => cancellationTokenSource.Dispose(), TaskScheduler.Default);
            }

            public void Start(Action aCallback)
            {
                Do.Assert(!iDisposed);
                Do.Assert(iTasks.Count() > 0);

                // ensure none of the tasks are currently running
                foreach (var task in iTasks)
                {
                    Do.Assert(task.Status != TaskStatus.Running
                                    && task.Status != TaskStatus.WaitingToRun
                                    && task.Status != TaskStatus.RanToCompletion);
                }

                Task last = iTasks.Last();
                // No continuation options, so this runs whatever the last task's outcome, which
                // lets the queue move on after a failed batch.
                last.ContinueWith(continuation =>
                {
                    foreach (var task in iTasks)
                    {
                        Do.Assert(task.Status == TaskStatus.RanToCompletion
                            || task.Status == TaskStatus.Faulted
                            || task.Status == TaskStatus.Canceled);
                    }

                    // execute the callback
                    aCallback();
                    return;
                });

                // start the list of commands
                var first = iTasks.First();
                // Only the first task is started explicitly; the rest run as their antecedents
                // complete.
                first.Start();
            }

            public IEnumerable<Task> Tasks
            {
                get
                {
                    return iTasks;
                }
            }

            /// <summary>
            /// Cancels this item alone through its own source, leaving other items untouched.
            /// </summary>
            public void Dispose()
            {
                Do.Assert(!iDisposed);

                iDisposed = true;

                // Cancel pending tasks
                iCancellationTokenSource.Cancel();
            }
        }
    }
}

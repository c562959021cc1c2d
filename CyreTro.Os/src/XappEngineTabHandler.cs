using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    // This class processes the output stream on behalf of a single tab
    //
    // We buffer outgoing statements, and we deliver them to the client
    // at a much more coarsely grained rate

    public class XappEngineTabHandler : IDisposable
    {
        /// <summary>
        /// Each queued statement is followed by this delimiter. At most kNumStatements statements
        /// go into one poll reply, and the rest wait for the next poll.
        /// </summary>
        private const string kStatementDelimeter = ";\r\n";
        private const int kNumStatements = 1000;
        private const int kPollTimeoutMilliseconds = 5000;
        private const int kDeathTimeoutMilliseconds = 30000;

        private readonly uint iId;
        private readonly Action<uint> iTabDied;
        private readonly object iLock;
        private readonly Queue<string> iTx;
        private readonly Timer iDeathTimer;
        private readonly ManualResetEvent iPollReady;
        private bool iPolling;
        private bool iDisposing;
        private readonly ManualResetEvent iDisposed;
        private bool iSuspended;

        // purpose of iPollCounter is to allow the client to identify responses
        private long iPollCounter;

        public XappEngineTabHandler(uint aId, Action<uint> aTabDied)
        {
            iId = aId;
            iTabDied = aTabDied;
            iLock = new object();
            iTx = new Queue<string>();
            iDeathTimer = new Timer(DeathTimerExpired);
            iPollReady = new ManualResetEvent(false);
            iPolling = false;
            iDisposing = false;
            iDisposed = new ManualResetEvent(false);
            iSuspended = false;

            iPollCounter = 0;
        }

        /// <summary>
        /// The timer is armed only after a poll returns (or on resume), so this fires when no poll
        /// has arrived for 30000 ms. It is ignored once disposal has started.
        /// </summary>
        private void DeathTimerExpired(object aState)
        {
            // In the event that we get disposed, or we receive a poll with 
            // sufficient data, we reset the death time to -1, so we should
            // only get here if the client hasn't polled within 30 seconds
            // which suggests the browser tab was closed
            lock (iLock)
            {
                if (!iDisposing)
                {
                    iTabDied(iId);
                }
            }
        }

        public uint Id
        {
            get
            {
                return iId;
            }
        }

        /// <summary>
        /// Long poll. The first pass returns at once if statements are queued. Otherwise it waits
        /// up to 5000 ms for Send, Suspend or Dispose, then checks again and returns JsonValue.Null
        /// if nothing arrived. It returns null only during disposal. The death timer is stopped for
        /// the duration of the poll and rearmed on return, except while suspended.
        /// </summary>
        public JsonValue Poll()
        {
            var hadTimeout = false;
            while (true)
            {
                lock (iLock)
                {
                    iPolling = false;

                    iDeathTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    if (iDisposing)
                    {
                        iDisposed.Set();
                        return null;
                    }

                    if (iTx.Count > 0
                        && !iSuspended)
                    {
                        var sb = new StringBuilder();
                        for (int count = 0; count < kNumStatements && iTx.Count > 0; ++count)
                        {
                            sb.Append(iTx.Dequeue());
                            sb.Append(kStatementDelimeter);
                        }
                        var statements = new JsonString(sb.ToString());

                        iDeathTimer.Change(kDeathTimeoutMilliseconds, Timeout.Infinite);

                        return CreatePollResponse(statements);
                    }
                    else if (hadTimeout
                        || iSuspended)
                    {
                        if (!iSuspended)
                        {
                            iDeathTimer.Change(kDeathTimeoutMilliseconds, Timeout.Infinite);
                        }
                        return JsonValue.Null;
                    }

                    // else, need to wait for a queue update to arrive
                    iPolling = true;
                    // Reset while holding the lock, so a Send after this point always wakes the
                    // wait below and is never lost.
                    iPollReady.Reset();
                }
                iPollReady.WaitOne(kPollTimeoutMilliseconds); // block until either we time out, or a new event arrives

                hadTimeout = true;
            }
        }
        /// <summary>
        /// "c" is a counter that increases with each reply, so the client can match responses. For
        /// example, the first reply has c=0 and the next has c=1. A null reply does not consume a
        /// number.
        /// </summary>
        private JsonObject CreatePollResponse(JsonValue aData)
        {
            var poll = new JsonObject();
            poll.Add("c", new JsonInteger(iPollCounter));
            ++iPollCounter;
            poll.Add("d", aData);
            return poll;
        }

        /// <summary>
        /// Wakes any waiting poll so it returns JsonValue.Null. While suspended, queued statements
        /// are held and the death timer stays off.
        /// </summary>
        public void Suspend()
        {
            lock(iLock)
            {
                iSuspended = true;
                iDeathTimer.Change(Timeout.Infinite, Timeout.Infinite);
                iPollReady.Set();
            }
        }
        public void Resume()
        {
            lock(iLock)
            {
                iSuspended = false;
                iDeathTimer.Change(kDeathTimeoutMilliseconds, Timeout.Infinite);
            }
        }
        public void Send(string aValue)
        {
            lock (iLock)
            {
                iTx.Enqueue(aValue);
                iPollReady.Set();
            }
        }

        /// <summary>
        /// Wakes a poll that is blocked, and waits for it to see iDisposing before the handles are
        /// freed. Without a poll, it signals itself. This blocks for as long as a running poll
        /// holds on.
        /// </summary>
        public void Dispose()
        {
            lock (iLock)
            {
                iDisposing = true;
                if (iPolling)
                {
                    iPollReady.Set();
                }
                else
                {
                    iDisposed.Set();
                }
            }
            iDisposed.WaitOne();
            iDisposed.Dispose();
            iPollReady.Dispose();
            iDeathTimer.Dispose();
        }
    }
}

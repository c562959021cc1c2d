using System;
using System.Diagnostics;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Runs the action, on a timer thread, soon after a Signal but no more often than once per
    /// aTimeoutMs; a Signal always leads to a run that starts after it.
    /// </summary>
    public class ModeratorMaxRate : IModerator
    {
        private readonly object iLock;
        private readonly uint iTimeoutMs;
        private readonly Action iAction;
        private readonly SafeTimer iTimer;
        private readonly Stopwatch iClock;
        private long iLastRunMs;
        private bool iArmed;

        public ModeratorMaxRate(uint aTimeoutMs, Action aAction)
        {
            iLock = new object();
            iTimeoutMs = aTimeoutMs;
            iAction = aAction;
            iTimer = new SafeTimer(Run);
            iClock = Stopwatch.StartNew();
            iLastRunMs = -(long)aTimeoutMs;
        }

        public void Signal()
        {
            lock (iLock)
            {
                if (!iArmed)
                {
                    iArmed = true;
                    long wait = iLastRunMs + iTimeoutMs - iClock.ElapsedMilliseconds;
                    iTimer.FireIn((uint)Math.Max(wait, 0));
                }
            }
        }

        public void Dispose()
        {
            iTimer.Dispose();
        }

        private void Run()
        {
            lock (iLock)
            {
                iArmed = false;
                iLastRunMs = iClock.ElapsedMilliseconds;
            }
            iAction();
        }
    }
}

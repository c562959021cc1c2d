/*
 * Builds timers that take an absolute time: each wraps a WatchableTimer on the factory's thread
 * around the action and turns the target into a delay using the shared time source.
 */
using System;

namespace CyreTro.Os.App
{
    public class WatchableThreadTimerFactory : ITimerFactory
    {
        private readonly IWatchableThread iThread;
        private readonly ITimeSource iTimeSource;

        public WatchableThreadTimerFactory(IWatchableThread aThread, ITimeSource aTimeSource)
        {
            iThread = aThread;
            iTimeSource = aTimeSource;
        }

        public IWatchableThreadTimer CreateWatchableThreadTimer(Action aAction)
        {
            return new WatchableThreadTimer(new WatchableTimer(iThread, aAction), iTimeSource);
        }

        private class WatchableThreadTimer : IWatchableThreadTimer
        {
            private readonly WatchableTimer iTimer;
            private readonly ITimeSource iTimeSource;

            public WatchableThreadTimer(WatchableTimer aTimer, ITimeSource aTimeSource)
            {
                iTimer = aTimer;
                iTimeSource = aTimeSource;
            }

            public ITimeSource TimeSource
            {
                get { return iTimeSource; }
            }

            /// <summary>
            /// A time already past fires at once.
            /// </summary>
            public void Schedule(DateTime aAt)
            {
                // Rounding up means the timer never fires early by the clock: a target 1.2 ms
                // ahead waits 2 ms; the clamp keeps the delay between 0 and one below
                // uint.MaxValue, so far-future times do not overflow the cast.
                double ms = Math.Ceiling((aAt - iTimeSource.GetTime()).TotalMilliseconds);
                iTimer.FireIn((uint)Math.Min(Math.Max(ms, 0), uint.MaxValue - 1));
            }

            public void Dispose()
            {
                iTimer.Dispose();
            }
        }
    }
}

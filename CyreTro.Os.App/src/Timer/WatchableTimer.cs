using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A SafeTimer whose action runs on the watchable thread, and not at all if the timer was
    /// re-armed, cancelled or disposed before it got there.
    /// </summary>
    public class WatchableTimer : SafeTimer
    {
        private readonly IWatchableThread iThread;
        private readonly Action iAction;

        public WatchableTimer(IWatchableThread aThread, Action aAction)
            : base(aAction)
        {
            iThread = aThread;
            iAction = aAction;
        }

        protected override void Elapsed(int aGeneration)
        {
            iThread.Schedule(() =>
            {
                if (IsCurrent(aGeneration))
                {
                    iAction();
                }
            });
        }
    }
}

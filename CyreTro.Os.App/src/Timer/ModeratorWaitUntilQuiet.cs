using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Runs the action once aTimeoutMs pass with no further Signal, on a timer thread.
    /// </summary>
    public class ModeratorWaitUntilQuiet : IModerator
    {
        private readonly uint iTimeoutMs;
        private readonly SafeTimer iTimer;

        public ModeratorWaitUntilQuiet(uint aTimeoutMs, Action aAction)
        {
            iTimeoutMs = aTimeoutMs;
            iTimer = new SafeTimer(aAction);
        }

        public void Signal()
        {
            iTimer.FireIn(iTimeoutMs);
        }

        public void Dispose()
        {
            iTimer.Dispose();
        }
    }
}

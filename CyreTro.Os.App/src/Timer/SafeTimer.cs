using System;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A one-shot timer that FireIn (re)arms; the action runs on a timer thread. Cancel and
    /// Dispose stop a pending firing, and both are safe from inside the action.
    /// </summary>
    public class SafeTimer : IDisposable
    {
        private readonly object iLock;
        private readonly Action iAction;
        private Timer iTimer;
        private int iGeneration;
        private bool iDisposed;

        public SafeTimer(Action aAction)
        {
            iLock = new object();
            iAction = aAction;
        }

        public void FireIn(uint aMilliseconds)
        {
            lock (iLock)
            {
                if (iDisposed)
                {
                    return;
                }
                Stop();
                iTimer = new Timer(Fired, ++iGeneration, aMilliseconds, Timeout.Infinite);
            }
        }

        public void Cancel()
        {
            lock (iLock)
            {
                Stop();
            }
        }

        public virtual void Dispose()
        {
            lock (iLock)
            {
                Stop();
                iDisposed = true;
            }
        }

        /// <summary>
        /// Runs the action for the firing of the given generation.
        /// </summary>
        protected virtual void Elapsed(int aGeneration)
        {
            iAction();
        }

        /// <summary>
        /// Whether the firing of this generation has been neither re-armed, cancelled nor disposed since.
        /// </summary>
        protected bool IsCurrent(int aGeneration)
        {
            lock (iLock)
            {
                return !iDisposed && aGeneration == iGeneration;
            }
        }

        private void Stop()
        {
            iGeneration++;
            if (iTimer != null)
            {
                iTimer.Dispose();
                iTimer = null;
            }
        }

        private void Fired(object aState)
        {
            int generation = (int)aState;
            if (IsCurrent(generation))
            {
                Elapsed(generation);
            }
        }
    }
}

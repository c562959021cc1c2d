using System;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Marks an owner as disposed and orders guarded work against that, across threads. The
    /// scopes it holds are re-entrant on one thread.
    /// </summary>
    public class DisposeHandler : IDisposable
    {
        private readonly object iLock;
        private bool iDisposed;

        public DisposeHandler()
        {
            iLock = new object();
            iDisposed = false;
        }

        /// <summary>
        /// Holds a scope that Dispose waits for; throws ObjectDisposedException once disposed.
        /// </summary>
        public IDisposable Lock()
        {
            Monitor.Enter(iLock);
            if (iDisposed)
            {
                Monitor.Exit(iLock);
                throw new ObjectDisposedException(GetType().Name);
            }
            return new Scope(iLock);
        }

        /// <summary>
        /// Runs the action, under the scope, only while not disposed, and returns whether it ran.
        /// </summary>
        public bool WhenNotDisposed(Action aAction)
        {
            lock (iLock)
            {
                if (iDisposed)
                {
                    return false;
                }
                aAction();
                return true;
            }
        }

        public void Dispose()
        {
            lock (iLock)
            {
                iDisposed = true;
            }
        }

        private class Scope : IDisposable
        {
            private object iLock;

            public Scope(object aLock)
            {
                iLock = aLock;
            }

            public void Dispose()
            {
                if (iLock != null)
                {
                    Monitor.Exit(iLock);
                    iLock = null;
                }
            }
        }
    }
}

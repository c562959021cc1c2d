using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A watchable that follows another, which may be swapped, or holds a value of its own. It
    /// updates its watchers only when the value changes.
    /// </summary>
    internal class WatchableFollower<T> : IDisposable
    {
        private readonly Watchable<T> iWatchable;
        private Binding<T> iBinding;

        public WatchableFollower(IWatchableThread aThread, string aId, T aValue)
        {
            iWatchable = new Watchable<T>(aThread, aId, aValue);
        }

        public IWatchable<T> Watchable
        {
            get { return iWatchable; }
        }

        /// <summary>
        /// Follows aSource, or takes aValue when aSource is null.
        /// </summary>
        public void Follow(IWatchable<T> aSource, T aValue)
        {
            Unbind();
            if (aSource == null)
            {
                Set(aValue);
            }
            else
            {
                iBinding = new Binding<T>(aSource, Set);
            }
        }

        public void Set(T aValue)
        {
            if (!EqualityComparer<T>.Default.Equals(iWatchable.Value, aValue))
            {
                iWatchable.Update(aValue);
            }
        }

        private void Unbind()
        {
            if (iBinding != null)
            {
                iBinding.Dispose();
                iBinding = null;
            }
        }

        public void Dispose()
        {
            Unbind();
            iWatchable.Dispose();
        }
    }
}

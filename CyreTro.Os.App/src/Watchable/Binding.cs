using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Runs the action with the watchable's current value at once, then with every update,
    /// until disposed. Dispose may be called more than once and from inside the action.
    /// </summary>
    public class Binding<T> : IWatcher<T>, IDisposable
    {
        private readonly IWatchable<T> iWatchable;
        private readonly Action<T> iAction;

        public Binding(IWatchable<T> aWatchable, Action<T> aAction)
        {
            iWatchable = aWatchable;
            iAction = aAction;
            iWatchable.AddWatcher(this);
        }

        void IWatcher<T>.ItemOpen(string aId, T aValue)
        {
            iAction(aValue);
        }

        void IWatcher<T>.ItemUpdate(string aId, T aValue, T aPrevious)
        {
            iAction(aValue);
        }

        void IWatcher<T>.ItemClose(string aId, T aValue)
        {
        }

        public void Dispose()
        {
            iWatchable.RemoveWatcher(this);
        }
    }
}

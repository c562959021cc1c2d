using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Mirrors an ordered watchable into a container control, one control per item at the same
    /// index. The binding owns the container and disposes it with itself.
    /// </summary>
    public class BindingOrdered<T> : IOrderedWatcher<T>, IDisposable
    {
        private readonly IWatchableOrdered<T> iWatchable;
        private readonly IContainerControl iContainerControl;
        private readonly Func<T, IControl> iControlFactory;

        public BindingOrdered(IWatchableOrdered<T> aWatchable, IContainerControl aContainerControl, Func<T, IControl> aControlFactory)
        {
            iWatchable = aWatchable;
            iContainerControl = aContainerControl;
            iControlFactory = aControlFactory;
            iWatchable.AddWatcher(this);
        }

        public void OrderedOpen()
        {
        }

        public void OrderedInitialised()
        {
        }

        public void OrderedAdd(T aItem, uint aIndex)
        {
            iContainerControl.Insert(iControlFactory(aItem), aIndex);
        }

        public void OrderedMove(T aItem, uint aFrom, uint aTo)
        {
            iContainerControl.Move(aFrom, aTo);
        }

        public void OrderedRemove(T aItem, uint aIndex)
        {
            iContainerControl.Remove(aIndex);
        }

        public void OrderedClose()
        {
        }

        public void Dispose()
        {
            iWatchable.RemoveWatcher(this);
            iContainerControl.Dispose();
        }
    }
}

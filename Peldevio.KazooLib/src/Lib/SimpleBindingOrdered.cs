/*
 * Turns an ordered watchable into one callback. The constructor registers the instance as a
 * watcher, and each add, move or remove passes the current item count to the callback. Dispose
 * unregisters it, and open, initialised and close events are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public class SimpleBindingOrdered<T> : IOrderedWatcher<T>, IDisposable
    {
        public SimpleBindingOrdered(IWatchableOrdered<T> aWatchable, Action<int> aOnChanged)
        {
            iWatchable = aWatchable;
            iOnChanged = aOnChanged;

            // Registration happens in the constructor, so the callback can fire as soon as the
            // watchable reports a change.
            iWatchable.AddWatcher(this);
        }


        public IEnumerable<T> Values
        {
            get { return iWatchable.Values; }
        }

        public void OrderedOpen()
        {
        }

        public void OrderedInitialised()
        {
        }

        /// <summary>
        /// Getting the count enumerates the whole Values sequence again on every event.
        /// </summary>
        public void OrderedAdd(T aItem, uint aIndex)
        {
            iOnChanged(iWatchable.Values.Count());
        }

        public void OrderedMove(T aItem, uint aFrom, uint aTo)
        {
            iOnChanged(iWatchable.Values.Count());
        }

        public void OrderedRemove(T aItem, uint aIndex)
        {
            iOnChanged(iWatchable.Values.Count());
        }

        public void OrderedClose()
        {
        }

        public void Dispose()
        {
            iWatchable.RemoveWatcher(this);
        }

        private IWatchableOrdered<T> iWatchable;
        private Action<int> iOnChanged;
    }
}

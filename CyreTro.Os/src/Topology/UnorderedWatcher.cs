/*
 * Adapts two actions to IUnorderedWatcher. Only adds and removes are passed on; open, initialised
 * and close are ignored. The owner therefore cannot tell the replay of existing items on
 * AddWatcher from later adds.
 */
using System;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Passes the adds and removes of an unordered watchable to two actions.
    /// </summary>
    internal class UnorderedWatcher<T> : IUnorderedWatcher<T>
    {
        private readonly Action<T> iAdd;
        private readonly Action<T> iRemove;

        public UnorderedWatcher(Action<T> aAdd, Action<T> aRemove)
        {
            iAdd = aAdd;
            iRemove = aRemove;
        }

        public void UnorderedOpen()
        {
        }

        public void UnorderedInitialised()
        {
        }

        public void UnorderedClose()
        {
        }

        /// <summary>
        /// Runs on whatever thread the watchable notifies on.
        /// </summary>
        public void UnorderedAdd(T aItem)
        {
            iAdd(aItem);
        }

        public void UnorderedRemove(T aItem)
        {
            iRemove(aItem);
        }
    }
}

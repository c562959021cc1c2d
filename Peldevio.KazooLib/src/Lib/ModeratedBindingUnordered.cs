/*
 * Mirrors an unordered watchable collection into a container control, keeping child controls in
 * comparer order. Once the constructor registers this object as a watcher, each add or remove
 * places or drops a control at the item's sorted position and signals a moderator. A burst of
 * changes therefore yields one aOnChanged call after aTimeout of quiet, run on the watchable's
 * thread. Dispose unregisters and also disposes the container it was given.
 */
using System;
using System.Collections.Generic;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public class ModeratedBindingUnordered<T> : IUnorderedWatcher<T>, IDisposable
    {
        /// <summary>
        /// Same as the main constructor with aFireInit false, so initialisation alone does not
        /// signal a change.
        /// </summary>
        public ModeratedBindingUnordered(
            IWatchableUnordered<T> aWatchable,
            IContainerControl aContainerControl,
            Func<T, IControl> aControlFactory,
            Action aOnChanged,
            uint aTimeout,
            IComparer< T > aComparer
        ) : this(aWatchable, aContainerControl, aControlFactory, aOnChanged, aTimeout, false, aComparer)
        {
        }

        public ModeratedBindingUnordered(
            IWatchableUnordered<T> aWatchable,
            IContainerControl aContainerControl,
            Func<T, IControl> aControlFactory,
            Action aOnChanged,
            uint aTimeout,
            bool aFireInit,
            IComparer< T > aComparer
        )
        {
            // Items are both key and value; an item the comparer finds equal to one already held
            // makes Add throw.
            iSortedList = new SortedList< T, T >( aComparer );
            iFireInit = aFireInit;
            iWatchable = aWatchable;
            iContainerControl = aContainerControl;
            iControlFactory = aControlFactory;
            iDisposeHandler = new DisposeHandler();
            // The callback checks the dispose handler when it finally runs, so a signal pending at
            // Dispose never reaches aOnChanged.
            iOnChangedModerator = new ModeratorWaitUntilQuiet(aTimeout, () => iWatchable.Schedule(() => iDisposeHandler.WhenNotDisposed(() => aOnChanged())));
            iWatchable.AddWatcher(this);
        }

        public void UnorderedAdd(T aItem)
        {
            IControl control = iControlFactory(aItem);
            iSortedList.Add( aItem, aItem );
            // Because the list is sorted, this index is where the control must go to keep the
            // container in step.
            int index = iSortedList.IndexOfKey( aItem );
            iContainerControl.Insert(control, (uint)index);
            iOnChangedModerator.Signal();
        }

        public void UnorderedClose()
        {
        }

        public void UnorderedInitialised()
        {
            if (iFireInit)
                iOnChangedModerator.Signal();
        }

        public void UnorderedOpen()
        {
        }

        public void UnorderedRemove(T aItem)
        {
            // The item must be held; otherwise IndexOfKey returns -1 and RemoveAt throws.
            int index = iSortedList.IndexOfKey( aItem );
            iSortedList.RemoveAt( index );
            iContainerControl.Remove( (uint)index );
            iOnChangedModerator.Signal();
        }

        public void Dispose()
        {
            // Marked disposed first so that any callback already queued skips aOnChanged.
            iDisposeHandler.Dispose();
            iWatchable.RemoveWatcher(this);
            iOnChangedModerator.Dispose();
            iContainerControl.Dispose();
        }

        private readonly IWatchableUnordered<T> iWatchable;
        private readonly IContainerControl iContainerControl;
        private readonly Func<T, IControl> iControlFactory;
        private readonly IModerator iOnChangedModerator;
        private readonly SortedList< T, T > iSortedList;
        private readonly bool iFireInit;
        private readonly DisposeHandler iDisposeHandler;
    }
}

/*
 * Keeps a container of controls in step with an ordered watchable list and raises a change
 * callback through a moderator. Each add builds a control with the factory and inserts it at the
 * item's index. Moves and removals act on the container by index alone, so container positions
 * must match list positions. Every change signals the moderator, whose action schedules aOnChanged
 * on the watchable and runs it only while the binding is not disposed.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public class ModeratedBindingOrdered<T> : IOrderedWatcher<T>, IDisposable
    {
        readonly IWatchableOrdered<T> iWatchable;
        readonly IContainerControl iContainerControl;
        readonly Func<T, IControl> iControlFactory;
        readonly IModerator iOnChangedModerator;
        readonly bool iFireInit;
        readonly DisposeHandler iDisposeHandler;

        /// <summary>
        /// Passes aFireInit as false, so initialisation on its own raises no change.
        /// </summary>
        public ModeratedBindingOrdered(
            IWatchableOrdered<T> aWatchable,
            IContainerControl aContainerControl,
            Func<T, IControl> aControlFactory,
            Action aOnChanged,
            uint aTimeout
                                    )
            : this(aWatchable, aContainerControl, aControlFactory, aOnChanged, aTimeout, false)
        {
        }

        public ModeratedBindingOrdered(
                                        IWatchableOrdered<T> aWatchable,
                                        IContainerControl aContainerControl,
                                        Func<T, IControl> aControlFactory,
                                        Action aOnChanged,
                                        uint aTimeout,
                                        bool aFireInit
                                      )
        {
            iFireInit = aFireInit;
            iWatchable = aWatchable;
            iContainerControl = aContainerControl;
            iControlFactory = aControlFactory;
            iDisposeHandler = new DisposeHandler();

            // Reaching aOnChanged takes three steps: the moderator's action schedules work on the
            // watchable, and that work is skipped once iDisposeHandler is disposed.
            iOnChangedModerator = new ModeratorWaitUntilQuiet(aTimeout, () => iWatchable.Schedule(() => iDisposeHandler.WhenNotDisposed(() => aOnChanged())));

            // Registering last means any callback that arrives through AddWatcher finds the
            // factory, container and moderator already set.
            iWatchable.AddWatcher(this);
        }

        public IEnumerable<T> Values
        {
            get
            {
                return iWatchable.Values;
            }
        }

        public void OrderedOpen()
        {
        }

        /// <summary>
        /// When aFireInit is set, this signal lets an empty list still lead to aOnChanged after
        /// initialisation.
        /// </summary>
        public void OrderedInitialised()
        {
            if (iFireInit)
            {
                iOnChangedModerator.Signal();
            }
        }

        public void OrderedAdd(T aItem, uint aIndex)
        {
            // When the factory returns null, the item gets no entry in the container and no signal
            // is raised.
            var control = iControlFactory(aItem);
            if (control != null)
            {
                iContainerControl.Insert(control, aIndex);
                iOnChangedModerator.Signal();
            }
        }

        public void OrderedMove(T aItem, uint aFrom, uint aTo)
        {
            iContainerControl.Move(aFrom, aTo);
            iOnChangedModerator.Signal();
        }

        public void OrderedRemove(T aItem, uint aIndex)
        {
            iContainerControl.Remove(aIndex);
            iOnChangedModerator.Signal();
        }

        public void OrderedClose()
        {
        }

        /// <summary>
        /// Disposing the handler first stops any aOnChanged that is already scheduled from running.
        /// The container control passed in is disposed here too, so the binding owns it.
        /// </summary>
        public void Dispose()
        {
            iDisposeHandler.Dispose();
            iWatchable.RemoveWatcher(this);
            iOnChangedModerator.Dispose();
            iContainerControl.Dispose();
        }
    }
}

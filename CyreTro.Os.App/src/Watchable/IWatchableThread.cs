using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The thread that watchables and their watchers run on.
    /// </summary>
    public interface IWatchableThread
    {
        /// <summary>
        /// Fails unless called on the watchable thread.
        /// </summary>
        void Assert();

        /// <summary>
        /// Queues the action to run later on the watchable thread and returns at once.
        /// </summary>
        void Schedule(Action aAction);

        /// <summary>
        /// Runs the action on the watchable thread and returns once it is done; inline when
        /// already on that thread.
        /// </summary>
        void Execute(Action aAction);
    }
}

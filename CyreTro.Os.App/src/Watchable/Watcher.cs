using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The same contract as Binding: the action gets the current value at once, then every update.
    /// </summary>
    public class Watcher<T> : Binding<T>
    {
        public Watcher(IWatchable<T> aWatchable, Action<T> aAction)
            : base(aWatchable, aAction)
        {
        }
    }
}

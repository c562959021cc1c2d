using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Runs the factory's action on the watchable thread at an absolute time of TimeSource's clock.
    /// </summary>
    public interface IWatchableThreadTimer : IDisposable
    {
        ITimeSource TimeSource { get; }
        void Schedule(DateTime aAt);
    }
}

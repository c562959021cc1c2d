using System;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// The app's own view of an available update; null means the runner's.
    /// </summary>
    public interface IViewAutoUpdate
    {
        /// <summary>
        /// Called on the UI thread with the newest release newer than the running version.
        /// aInstall (blocking, for any thread) downloads it and starts its installer; false when it failed.
        /// </summary>
        void UpdateAvailable(AutoUpdateRelease aRelease, Func<bool> aInstall);
    }
}

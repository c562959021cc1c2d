using System;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Runs aRefresh on the watchable thread at once and again after each change of the device
    /// service, until disposed. Made and disposed on the watchable thread.
    /// </summary>
    internal class DeviceWatcher : IDisposable
    {
        private readonly IWatchableThread iThread;
        private readonly IDeviceService iService;
        private readonly Action iRefresh;
        private bool iDisposed;

        public DeviceWatcher(IWatchableThread aThread, IDeviceService aService, Action aRefresh)
        {
            iThread = aThread;
            iService = aService;
            iRefresh = aRefresh;
            iService.Changed += Changed;
            iRefresh();
        }

        private void Changed()
        {
            iThread.Schedule(() =>
            {
                if (!iDisposed)
                {
                    iRefresh();
                }
            });
        }

        public void Dispose()
        {
            iService.Changed -= Changed;
            iDisposed = true;
        }

        /// <summary>
        /// Updates the watchable only when the value differs.
        /// </summary>
        public static void Set<T>(Watchable<T> aWatchable, T aValue)
        {
            if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(aWatchable.Value, aValue))
            {
                aWatchable.Update(aValue);
            }
        }
    }
}

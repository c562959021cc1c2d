/*
 * Holds the devices present and publishes them in an unordered watchable on one thread. Add and
 * Remove may be called from any thread: they schedule their work on the watchable thread, where
 * iPresent records every known device and iDevices shows the visible ones. Suspend hides all
 * present devices from watchers but still tracks arrivals and departures. Resume re-adds whatever
 * is present at that moment. After Dispose, adds and removes that are still scheduled do nothing.
 */
using System;
using System.Collections.Generic;

using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;
using ohLog;

namespace CyreTro.Os
{
    /// <summary>
    /// The devices present, on the framework's thread. Devices may be added and removed from any
    /// thread. While suspended the network shows no device; those still present come back on
    /// Resume.
    /// </summary>
    public class TopologyNetwork : IDisposable
    {
        private readonly IWatchableThread iThread;
        private readonly ILog iLog;
        private readonly ITagManager iTagManager;
        /// <summary>
        /// Every device added and not yet removed, whether or not the network is suspended, in
        /// order of arrival.
        /// </summary>
        private readonly List<IInjectorDevice> iPresent;
        private readonly WatchableUnordered<IInjectorDevice> iDevices;
        private bool iSuspended;
        private bool iDisposed;

        public TopologyNetwork(IWatchableThread aThread, ILog aLog)
        {
            iThread = aThread;
            iLog = aLog;
            iTagManager = new TagManager();
            iPresent = new List<IInjectorDevice>();
            iDevices = new WatchableUnordered<IInjectorDevice>(aThread);
        }

        internal IWatchableThread Thread
        {
            get { return iThread; }
        }

        internal ITagManager TagManager
        {
            get { return iTagManager; }
        }

        internal IWatchableUnordered<IInjectorDevice> Devices
        {
            get { return iDevices; }
        }

        public void Add(IInjectorDevice aDevice)
        {
            // Schedule rather than Execute, so a caller on another thread does not wait for the
            // watchers.
            iThread.Schedule(() =>
            {
                if (!iDisposed)
                {
                    iLog.Write("TopologyNetwork: added {0}", aDevice.Udn);
                    iPresent.Add(aDevice);
                    // While suspended the device is only recorded; Resume publishes it.
                    if (!iSuspended)
                    {
                        iDevices.Add(aDevice);
                    }
                }
            });
        }

        public void Remove(IInjectorDevice aDevice)
        {
            iThread.Schedule(() =>
            {
                // Only devices in iPresent are acted on, so a repeated or unknown removal does
                // nothing. While suspended, iDevices no longer holds the device, so its Remove
                // tells no watcher.
                if (!iDisposed && iPresent.Remove(aDevice))
                {
                    iLog.Write("TopologyNetwork: removed {0}", aDevice.Udn);
                    iDevices.Remove(aDevice);
                }
            });
        }

        public void Add(CpDevice aDevice)
        {
            // The cast needs CpDevice to be an IInjectorDevice; if it is not, the cast throws
            // InvalidCastException.
            Add((IInjectorDevice)aDevice);
        }

        public void Remove(CpDevice aDevice)
        {
            Remove((IInjectorDevice)aDevice);
        }

        /// <summary>
        /// On the framework's thread.
        /// </summary>
        public void Suspend()
        {
            // Must already run on the thread, because iPresent and iDevices are touched directly
            // rather than through Schedule.
            iThread.Assert();
            // The flag is set first, so adds that run after this are held back from iDevices.
            iSuspended = true;
            foreach (var device in iPresent)
            {
                iDevices.Remove(device);
            }
        }

        public void Resume()
        {
            iThread.Assert();
            // For example, with A and B present at Suspend, C arriving and A leaving, Resume
            // publishes B and C.
            iSuspended = false;
            foreach (var device in iPresent)
            {
                iDevices.Add(device);
            }
        }

        public void Dispose()
        {
            iThread.Execute(() =>
            {
                // Makes the Add and Remove actions that are still scheduled into no-ops.
                iDisposed = true;
                iPresent.Clear();
                iDevices.Dispose();
            });
        }
    }
}

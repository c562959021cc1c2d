// Stand-in for the network stack's device discovery: the injectors add the simulated devices that
// devices.json describes, at once and again on a refresh, and remove them when disposed.
using System;
using System.Collections.Generic;
using System.Linq;

using ohLog;

namespace CyreTro.Os.Support
{
    /// <summary>
    /// Adds the devices it is given; disposing it removes them and stops them.
    /// </summary>
    public abstract class InjectorSimulated : Injector
    {
        private readonly Action<IInjectorDevice> iAdd;
        private readonly Action<IInjectorDevice> iRemove;
        private readonly ILog iLog;
        private readonly Func<DevicesConfiguration, IEnumerable<IInjectorDevice>> iFind;
        private readonly List<IInjectorDevice> iDevices;

        internal InjectorSimulated(Action<IInjectorDevice> aAdd, Action<IInjectorDevice> aRemove, ILog aLog, Func<DevicesConfiguration, IEnumerable<IInjectorDevice>> aFind)
        {
            iAdd = aAdd;
            iRemove = aRemove;
            iLog = aLog;
            iFind = aFind;
            iDevices = new List<IInjectorDevice>();
            Refresh();
        }

        /// <summary>
        /// Reads devices.json again: a device it no longer describes is gone, one it newly describes is found.
        /// </summary>
        public override void Refresh()
        {
            var found = iFind(DevicesConfiguration.Load()).ToList();
            lock (iDevices)
            {
                foreach (var device in iDevices.Where(d => !found.Any(f => f.Udn == d.Udn)).ToList())
                {
                    iLog.Write("{0}: {1} gone", GetType().Name, device.Udn);
                    Remove(device);
                }
                foreach (var device in found)
                {
                    if (iDevices.Any(d => d.Udn == device.Udn))
                    {
                        (device as IDisposable)?.Dispose();
                        continue;
                    }
                    iLog.Write("{0}: {1}", GetType().Name, device.Udn);
                    iDevices.Add(device);
                    iAdd(device);
                }
            }
        }

        public override void Dispose()
        {
            lock (iDevices)
            {
                foreach (var device in iDevices.ToList())
                {
                    Remove(device);
                }
            }
        }

        private void Remove(IInjectorDevice aDevice)
        {
            iDevices.Remove(aDevice);
            iRemove(aDevice);
            (aDevice as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// The players.
    /// </summary>
    public class InjectorProduct : InjectorSimulated
    {
        public InjectorProduct(Action<IInjectorDevice> aAdd, Action<IInjectorDevice> aRemove, ILog aLog)
            : base(aAdd, aRemove, aLog, c => c.Players.Select(p => (IInjectorDevice)new SimulatedPlayer(p)))
        {
        }
    }

    /// <summary>
    /// The multi-room senders of the players that have one.
    /// </summary>
    public class InjectorSender : InjectorSimulated
    {
        public InjectorSender(Action<IInjectorDevice> aAdd, Action<IInjectorDevice> aRemove, ILog aLog)
            : base(aAdd, aRemove, aLog, c => c.Players.Where(p => p.Sender).Select(p => (IInjectorDevice)new SimulatedSender(p)))
        {
        }
    }

    /// <summary>
    /// The media servers.
    /// </summary>
    public class InjectorContentDirectory : InjectorSimulated
    {
        public InjectorContentDirectory(Action<IInjectorDevice> aAdd, Action<IInjectorDevice> aRemove, ILog aLog)
            : base(aAdd, aRemove, aLog, c => c.Servers.Select(s => (IInjectorDevice)new SimulatedMediaServer(s)))
        {
        }
    }
}

// Stand-in for the network stack's device discovery: the injectors add the simulated devices that
// devices.json describes, at once, and remove them when disposed.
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
        private readonly Action<IInjectorDevice> iRemove;
        private readonly List<IInjectorDevice> iDevices;

        protected InjectorSimulated(Action<IInjectorDevice> aAdd, Action<IInjectorDevice> aRemove, ILog aLog, IEnumerable<IInjectorDevice> aDevices)
        {
            iRemove = aRemove;
            iDevices = aDevices.ToList();
            foreach (var device in iDevices)
            {
                aLog.Write("{0}: {1}", GetType().Name, device.Udn);
                aAdd(device);
            }
        }

        public override void Dispose()
        {
            foreach (var device in iDevices)
            {
                iRemove(device);
                var disposable = device as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            iDevices.Clear();
        }
    }

    /// <summary>
    /// The players.
    /// </summary>
    public class InjectorProduct : InjectorSimulated
    {
        public InjectorProduct(Action<IInjectorDevice> aAdd, Action<IInjectorDevice> aRemove, ILog aLog)
            : base(aAdd, aRemove, aLog, DevicesConfiguration.Load().Players.Select(p => (IInjectorDevice)new SimulatedPlayer(p)))
        {
        }
    }

    /// <summary>
    /// The multi-room senders of the players that have one.
    /// </summary>
    public class InjectorSender : InjectorSimulated
    {
        public InjectorSender(Action<IInjectorDevice> aAdd, Action<IInjectorDevice> aRemove, ILog aLog)
            : base(aAdd, aRemove, aLog, DevicesConfiguration.Load().Players.Where(p => p.Sender).Select(p => (IInjectorDevice)new SimulatedSender(p)))
        {
        }
    }

    /// <summary>
    /// The media servers.
    /// </summary>
    public class InjectorContentDirectory : InjectorSimulated
    {
        public InjectorContentDirectory(Action<IInjectorDevice> aAdd, Action<IInjectorDevice> aRemove, ILog aLog)
            : base(aAdd, aRemove, aLog, DevicesConfiguration.Load().Servers.Select(s => (IInjectorDevice)new SimulatedMediaServer(s)))
        {
        }
    }
}

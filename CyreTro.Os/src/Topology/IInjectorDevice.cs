using System;

namespace CyreTro.Os
{
    /// <summary>
    /// A player or media server on the network, however it was found. Its services are asked for
    /// by interface; Service returns null for one the device does not offer.
    /// </summary>
    public interface IInjectorDevice
    {
        string Udn { get; }
        T Service<T>() where T : class;
    }

    /// <summary>
    /// Changed is raised, on any thread, after the service's state has changed.
    /// </summary>
    public interface IDeviceService
    {
        event Action Changed;
    }
}

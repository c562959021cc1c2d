using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A media server or streaming service as the app sees it. CreateSession calls back with null on
    /// failure.
    /// </summary>
    public interface IProxyMediaEndpoint : IDisposable
    {
        string Id { get; }
        string Name { get; }
        string ManufacturerName { get; }
        IDevice Device { get; }
        bool SupportsList();
        bool SupportsSearch();
        void CreateSession(string aId, Action<IMediaEndpointSession> aCallback);
    }

    /// <summary>
    /// The device behind an endpoint; null for a service.
    /// </summary>
    public interface IDevice
    {
        string Udn { get; }
    }

    public interface IMusicEndpoint
    {
        IProxyMediaEndpoint Endpoint { get; }
    }
}

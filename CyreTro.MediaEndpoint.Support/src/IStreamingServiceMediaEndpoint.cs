using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Marks an endpoint backed by an online streaming service rather than a media server.
    /// </summary>
    public interface IStreamingServiceMediaEndpoint : IProxyMediaEndpoint
    {
    }
}

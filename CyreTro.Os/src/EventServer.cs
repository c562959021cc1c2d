using System;

namespace CyreTro.Os
{
    /// <summary>
    /// Delivers UPnP events of the framework's own devices; it has none on this host, so it holds nothing.
    /// </summary>
    public class EventServer : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

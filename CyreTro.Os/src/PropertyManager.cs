using System;

namespace CyreTro.Os
{
    /// <summary>
    /// Keeps the framework's persisted properties; no app reads any on this host, so it holds nothing.
    /// </summary>
    public class PropertyManager : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

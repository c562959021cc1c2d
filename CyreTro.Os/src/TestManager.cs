using System;

namespace CyreTro.Os
{
    /// <summary>
    /// Runs the framework's self tests on request; none is requested on this host, so it holds nothing.
    /// </summary>
    public class TestManager : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

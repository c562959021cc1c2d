using System;

namespace CyreTro.Os
{
    /// <summary>
    /// Updates installed apps from their store; apps here are installed by their runner, so it holds nothing.
    /// </summary>
    public class UpdateManager : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

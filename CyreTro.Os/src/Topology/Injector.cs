using System;

namespace CyreTro.Os.Support
{
    /// <summary>
    /// Finds devices and hands them to the framework through the add and remove actions it was
    /// made with; disposing it removes what it added.
    /// </summary>
    public abstract class Injector : IDisposable
    {
        /// <summary>
        /// Looks again: devices gone are removed, new ones added.
        /// </summary>
        public abstract void Refresh();

        public abstract void Dispose();
    }
}

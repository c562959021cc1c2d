using System;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The framework as its runner and the device injectors see it.
    /// </summary>
    public interface IFramework : IDisposable
    {
        void Add(IInjectorDevice aDevice);
        void Remove(IInjectorDevice aDevice);

        /// <summary>
        /// Returns the URI of the app's index page.
        /// </summary>
        string Install(IAppFactory aAppFactory);
        void Start();
        void Suspend();
        void Resume();
    }
}

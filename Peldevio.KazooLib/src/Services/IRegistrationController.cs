/*
 * Provides an action that takes a container for a banner and accepts a handler that receives the
 * banner image as a string.
 */
using System;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Services
{
    public interface IRegistrationController : IDisposable
    {
        Action<IContainerControl> BannerAction { get; }

        Action<string> BannerImageHandler { set; }
    }
}

/*
 * Interface for an app whose only contract is IDisposable's Dispose.
 */
using System;

namespace CyreTro.Os.App
{
    public interface IApp : IDisposable
    {
    }
}

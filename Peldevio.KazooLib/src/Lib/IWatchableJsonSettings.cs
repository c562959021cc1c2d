/*
 * Holds a settings object of type T under an id, lets callers watch it and replace it through
 * Update, and exposes the JSON serialiser for T.
 */
using System;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public interface IWatchableJsonSettings<T> : IDisposable where T : ISerialisableSettings
    {
        string Id { get; }

        IWatchable<T> Settings { get; }

        IJsonSerialiser<T> Serialiser { get; }

        void Update(T aSettings);
    }
}

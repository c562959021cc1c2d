/*
 * View of a list exposing its total and an ETag, plus a ranged Read that reports data, errors and
 * modification through separate callbacks.
 */
using System;
using System.Threading;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public interface ISnapshot<T>
    {
        uint Total { get; }
        void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IFragment<T>> aCallback, Action<Exception> aErrorCallback, Action aModifiedCallback);
        string ETag { get; }
    }
}

/*
 * Creates a streaming-service media endpoint asynchronously, reporting the endpoint or a failure
 * through callbacks.
 */
using System;
using System.Threading;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IStreamingServiceMediaEndpointFactory
    {
        void Create(CancellationToken aCancellationToken, Action<IStreamingServiceMediaEndpoint> aCallback, Action<Exception> aError);
    }
}

/*
 * Creates a session asynchronously, delivering it or an exception through callbacks.
 */
using System;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IStreamingServiceSessionFactory 
    {
        void Create(Action<IStreamingServiceSession> aSuccess, Action<Exception> aFailure);
    }
}

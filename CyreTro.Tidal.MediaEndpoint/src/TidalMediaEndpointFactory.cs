/*
 * Creates a Tidal endpoint asynchronously. It starts a login and, when that task ends, moves to
 * the watchable thread. There it either reports the failure, or wraps the login result in a
 * session and client and hands back a new endpoint. The options supply the application token and
 * are also passed to the client.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using ohLog;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Logs in, then builds the client and the endpoint. Both callbacks run on the watchable
    /// thread; nothing is called back once the token is cancelled.
    /// </summary>
    public class TidalMediaEndpointFactory : IStreamingServiceMediaEndpointFactory
    {
        private readonly IStreamingServiceAuthenticator<TidalCredentials> iAuthenticator;
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly ILocalisation iLocalisation;
        private readonly ILog iLog;
        private readonly IRestApi iRestApi;
        private readonly TidalSessionOptions iOptions;

        public TidalMediaEndpointFactory(IStreamingServiceAuthenticator<TidalCredentials> aAuthenticator, ITagManager aTagManager, IWatchableThread aWatchableThread, ILocalisation aLocalisation, ILog aLog, IRestApi aRestApi, TidalSessionOptions aOptions)
        {
            iAuthenticator = aAuthenticator;
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iLocalisation = aLocalisation;
            iLog = aLog;
            iRestApi = aRestApi;
            iOptions = aOptions;
        }

        public void Create(CancellationToken aCancellationToken, Action<IStreamingServiceMediaEndpoint> aCallback, Action<Exception> aError)
        {
            // The continuation runs on the default scheduler whatever the caller's context, and it
            // receives every outcome of the login, including a fault.
            iAuthenticator.Login(aCancellationToken).ContinueWith(t =>
            {
                iWatchableThread.Schedule(() =>
                {
                    // Cancellation is checked on the watchable thread, so a cancel that arrives
                    // after login has finished, but before this action runs, still suppresses both
                    // callbacks.
                    if (aCancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    if (t.IsFaulted)
                    {
                        // t.Exception is the AggregateException that wraps the login failure, not
                        // the inner exception itself.
                        aError(t.Exception);
                        return;
                    }
                    var client = new TidalClient(new TidalSession(iRestApi, iOptions.ApplicationToken, t.Result, iAuthenticator), iOptions);
                    aCallback(new TidalMediaEndpoint(iTagManager, iWatchableThread, iLocalisation, iLog, client));
                });
            }, TaskScheduler.Default);
        }
    }
}

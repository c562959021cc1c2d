/*
 * Logs in to the streaming account in the background, then hands the rest to the watchable thread.
 * There it either reports the login failure or builds a session from the credentials, wraps the
 * session in a client and returns a new endpoint through the callback. Cancellation is checked on
 * the watchable thread after login completes and before either callback runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using ohLog;

namespace CyreTro.TuneIn.MediaEndpoint
{
    /// <summary>
    /// Reads the account, then builds the client and the endpoint. Both callbacks run on the
    /// watchable thread; nothing is called back once the token is cancelled.
    /// </summary>
    public class TuneInMediaEndpointFactory : IStreamingServiceMediaEndpointFactory
    {
        private readonly IStreamingServiceAuthenticator<TuneInCredentials> iAuthenticator;
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly ILog iLog;
        private readonly IRestApi iRestApi;
        private readonly TuneInSessionOptions iOptions;

        public TuneInMediaEndpointFactory(IStreamingServiceAuthenticator<TuneInCredentials> aAuthenticator, ITagManager aTagManager, IWatchableThread aWatchableThread, ILog aLog, IRestApi aRestApi, TuneInSessionOptions aOptions)
        {
            iAuthenticator = aAuthenticator;
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iLog = aLog;
            iRestApi = aRestApi;
            iOptions = aOptions;
        }

        public void Create(CancellationToken aCancellationToken, Action<IStreamingServiceMediaEndpoint> aCallback, Action<Exception> aError)
        {
            iAuthenticator.Login(aCancellationToken).ContinueWith(t =>
            {
                // The continuation runs on a pool thread (TaskScheduler.Default). Schedule moves
                // both callbacks, and the building of the client and endpoint, onto the watchable
                // thread.
                iWatchableThread.Schedule(() =>
                {
                    // This is checked before the fault test, so a login that failed after
                    // cancellation reports nothing.
                    if (aCancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    if (t.IsFaulted)
                    {
                        // t.Exception is the task's AggregateException, not the inner error.
                        aError(t.Exception);
                        return;
                    }
                    // t.Result holds the credentials from Login; the application token and the
                    // other options come from iOptions.
                    var client = new TuneInClient(new TuneInSession(iRestApi, iOptions.ApplicationToken, t.Result), iOptions);
                    aCallback(new TuneInMediaEndpoint(iTagManager, iWatchableThread, client));
                });
            }, TaskScheduler.Default);
        }
    }
}

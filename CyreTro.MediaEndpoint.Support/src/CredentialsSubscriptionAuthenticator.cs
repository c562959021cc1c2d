/*
 * Turns a credentials subscription into login and logout tasks for a streaming service. Each call
 * runs on a pool task that schedules its work on the watchable thread, where the subscription is
 * read. The pool task then blocks until that work signals or the token is cancelled. The first
 * Login on an instance calls Login on the subscription, and later ones call ReLogin. Failures
 * surface as the subscription task's inner exception, and cancellation as TaskCanceledException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public class CredentialsSubscriptionAuthenticator : IStreamingServiceAuthenticator<CredentialsLoginResult>
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly ICredentialsSubscription iCredentialsSubscription;
        /// <summary>
        /// Read and cleared only inside actions scheduled on the watchable thread.
        /// </summary>
        private bool iFirstLogin;

        public CredentialsSubscriptionAuthenticator(IWatchableThread aWatchableThread, ICredentialsSubscription aCredentialsSubscription)
        {
            iWatchableThread = aWatchableThread;
            iCredentialsSubscription = aCredentialsSubscription;
            iFirstLogin = true;
        }

        public Task<CredentialsLoginResult> Login(CancellationToken aCancellationToken)
        {
            return Task.Factory.StartNew<CredentialsLoginResult>(() =>
            {
                var credentialsLoginResult = new CredentialsLoginResult();

                var waitHandle = new ManualResetEvent(false);
                Exception exception = null;

                // The subscription is touched only on the watchable thread; this pool task just
                // waits for the outcome.
                iWatchableThread.Schedule(() =>
                {
                    if (!aCancellationToken.IsCancellationRequested)
                    {
                        var credentials = iCredentialsSubscription.Credentials.Value;
                        
                        // Missing, disabled or empty credentials fail at once with
                        // InvalidCredentialsException, and no login is attempted.
                        if (!credentials.Available || !credentials.Enabled || string.IsNullOrEmpty(credentials.Data))
                        {
                            exception = new InvalidCredentialsException("No longer signed in.");
                            waitHandle.Set();
                            return;
                        }

                        credentialsLoginResult.Data = credentials.Data;

                        Func<Task<string>> login = () => iCredentialsSubscription.ReLogin();
                        // Only the first attempt through this instance uses a full Login. The flag
                        // is cleared before the call, so even after a failed first login the next
                        // attempt is a ReLogin.
                        if (iFirstLogin)
                        {
                            iFirstLogin = false;
                            login = () => iCredentialsSubscription.Login();
                        }

                        // Because the continuation takes the token and NotOnCanceled, cancellation
                        // stops it from running; the wait below then wakes through the token's
                        // handle instead.
                        login().ContinueWith(t =>
                        {
                            if (!t.IsFaulted)
                            {
                                credentialsLoginResult.LoginResult = t.Result;
                                credentialsLoginResult.IsAuthenticated = true;
                            }
                            else
                            {
                                // Unwrapped so the returned task faults with the subscription's
                                // own error, not a nested AggregateException.
                                exception = t.Exception.InnerException;
                            }
                            waitHandle.Set();
                        }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
                    }
                });

                // Returns when the work signals or the token is cancelled, whichever comes first.
                // If cancellation comes before the scheduled action runs, that action does
                // nothing.
                WaitHandle.WaitAny(new WaitHandle[] { waitHandle, aCancellationToken.WaitHandle });

                // When both have happened, the error is reported ahead of the cancellation.
                if (exception != null)
                {
                    throw exception;
                }
                if (aCancellationToken.IsCancellationRequested)
                {
                    throw new TaskCanceledException();
                }
                return credentialsLoginResult;
            }, aCancellationToken);
        }

        public Task Logout(IStreamingServiceCredentials aCredentials, CancellationToken aCancellationToken)
        {
            return Task.Factory.StartNew(() =>
            {
                var waitHandle = new ManualResetEvent(false);
                Exception exception = null;

                iWatchableThread.Schedule(() =>
                {
                    if (!aCancellationToken.IsCancellationRequested)
                    {
                        // Clears the stored credentials through the subscription, with the same
                        // wait, error and cancellation handling as Login.
                        iCredentialsSubscription.Clear().ContinueWith(t =>
                        {
                            if (t.IsFaulted)
                            {
                                exception = t.Exception.InnerException;
                            }
                            waitHandle.Set();
                        }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
                    }
                });

                WaitHandle.WaitAny(new WaitHandle[] { waitHandle, aCancellationToken.WaitHandle });

                if (exception != null)
                {
                    throw exception;
                }
                if (aCancellationToken.IsCancellationRequested)
                {
                    throw new TaskCanceledException();
                }
            }, aCancellationToken);
        }
    }

    /// <summary>
    /// Raised when the subscription has no usable credentials at login time.
    /// </summary>
    internal class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string aMessage)
            : base(aMessage)   
        {   
        }
    }
}

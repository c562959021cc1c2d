/*
 * Produces TuneIn credentials from the player's stored account rather than from a network login.
 * Login reads the current credentials on the watchable thread and completes a task with them;
 * Logout clears them there. Both return tasks that complete off the caller's thread, once the
 * scheduled work has run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.TuneIn.MediaEndpoint
{
    /// <summary>
    /// TuneIn has no login exchange: the player's credentials give the username, and their Data the
    /// partner id sent with every request. The password is added later, once verified (see
    /// ITuneInEndpoint).
    /// </summary>
    public class TuneInCredentialsServiceAuthenticator : IStreamingServiceAuthenticator<TuneInCredentials>
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly ICredentialsSubscription iCredentialsSubscription;

        public TuneInCredentialsServiceAuthenticator(IWatchableThread aWatchableThread, ICredentialsSubscription aCredentialsSubscription)
        {
            iWatchableThread = aWatchableThread;
            iCredentialsSubscription = aCredentialsSubscription;
        }

        public Task<TuneInCredentials> Login(CancellationToken aCancellationToken)
        {
            var completion = new TaskCompletionSource<TuneInCredentials>();
            // A cancel completes the task as cancelled at once. The Try methods let whichever of
            // cancel, result or fault comes first win, and make the later ones no-ops.
            aCancellationToken.Register(() => completion.TrySetCanceled());

            // The credentials are read on the watchable thread.
            iWatchableThread.Schedule(() =>
            {
                try
                {
                    var credentials = iCredentialsSubscription.Credentials.Value;
                    // Unavailable credentials, and credentials with empty Data, both fail the task
                    // with this exception through the catch below, so nothing is thrown to the
                    // scheduler.
                    if (!credentials.Available || string.IsNullOrEmpty(credentials.Data))
                    {
                        throw new InvalidOperationException("No TuneIn account on this player.");
                    }
                    completion.TrySetResult(new TuneInCredentials { AccessToken = credentials.Data, Username = credentials.Username });
                }
                catch (Exception e)
                {
                    completion.TrySetException(e);
                }
            });

            return completion.Task;
        }

        public Task Logout(IStreamingServiceCredentials aCredentials, CancellationToken aCancellationToken)
        {
            // Clear returns a task, and Unwrap makes the returned task finish when that clearing
            // task finishes, not merely when Clear has been called.
            var completion = new TaskCompletionSource<Task>();
            iWatchableThread.Schedule(() => completion.SetResult(iCredentialsSubscription.Clear()));
            return completion.Task.Unwrap();
        }
    }
}

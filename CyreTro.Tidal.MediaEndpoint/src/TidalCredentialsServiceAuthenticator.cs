using System;
using System.Linq;
using System.Threading.Tasks;

using RestSharp;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Service authenticator for Tidal extends the base default service authenticator.
    /// This is because Tidal requires a valid UserId (not to be confused with UserName)
    /// before any streaming can occur.  This is a value retrieved only when a user has
    /// just logged in by the user's SessionId and CountryCode.  This class performs this
    /// work over the CredentialsSubscriptionAuthenticator.
    /// </summary>
    public class TidalCredentialsServiceAuthenticator : IStreamingServiceAuthenticator<TidalCredentials>
    {
        public TidalCredentialsServiceAuthenticator(IWatchableThread aWatchableThread,
                                                    IRestApi aRestApi,
                                                    ICredentialsSubscription aCredentialsSubscription)
        {
            // The thread is asserted here, so this object must be constructed on the watchable
            // thread it is given.
            iWatchableThread = aWatchableThread;
            iWatchableThread.Assert();
            iRestApi = aRestApi;
            iCredentialsSubscription = aCredentialsSubscription;
            iSubscriptionAuthenticator = new CredentialsSubscriptionAuthenticator(iWatchableThread, iCredentialsSubscription);
        }

        /// <summary>
        /// Logs in the user using the latest CredentialsSubcription for Tidal.
        /// </summary>
        /// <param name="aCancellationToken"></param>
        /// <returns>TidalCredentials which is the username, sessionid, userid, and countrycode.</returns>
        public Task<TidalCredentials> Login(System.Threading.CancellationToken aCancellationToken)
        {
            // The continuation runs on the default scheduler rather than the watchable thread, so
            // the blocking waits below do not stall that thread.
            var lWrapLoginTask = iSubscriptionAuthenticator.Login(aCancellationToken).ContinueWith(t =>
            {
                // A faulted login is rethrown so the returned task faults as well, instead of
                // building credentials from a missing result.
                if (t.IsFaulted)
                    throw t.Exception;

                Do.Assert(t.Result.LoginResult != null);
                Do.Assert(t.Result.Data != null);

                var lCredentials = new TidalCredentials
                {
                    IsAuthenticated = true,
                    CountryCode = t.Result.Data,
                    SessionId = t.Result.LoginResult
                };

                // The user id is never part of the login result, so it is looked up from the new
                // session id and country code each time a login is made.
                var lGetAuthenticatedUserTask = GetAuthenticatedUser(lCredentials.SessionId, lCredentials.CountryCode, aCancellationToken).SuppressFinalizerExceptions();

                try
                {
                    // Waiting here wraps any failure in an AggregateException, which is why the
                    // catch below has to unwrap it to find the cause.
                    lGetAuthenticatedUserTask.Wait();
                    lCredentials.UserId = lGetAuthenticatedUserTask.Result;
                }
                catch (AggregateException e)
                {
                    var lInnerException = GetInnerException(e);
                    // Only a NotFoundError leads to a retry. The lookup has already been tried
                    // with a real session, so the session is taken to be gone and one fresh login
                    // is made. Any other failure is rethrown unchanged.
                    if (lInnerException is NotFoundError)
                    {
                        // A second login supersedes the session and country code from the first
                        // one. Both fields are overwritten before the lookup is retried.
                        var lLoginTask = iSubscriptionAuthenticator.Login(aCancellationToken);

                        lLoginTask.Wait();

                        Do.Assert(lLoginTask.Result.LoginResult != null);
                        Do.Assert(lLoginTask.Result.Data != null);

                        lCredentials.CountryCode = lLoginTask.Result.Data;
                        lCredentials.SessionId = lLoginTask.Result.LoginResult;

                        var lGetAuthenticatedUserTask2 = GetAuthenticatedUser(lCredentials.SessionId, lCredentials.CountryCode, aCancellationToken).SuppressFinalizerExceptions();

                        // There is only one retry. If this lookup also fails, its
                        // AggregateException escapes the catch and faults the login task.
                        lGetAuthenticatedUserTask2.Wait();

                        lCredentials.UserId = lGetAuthenticatedUserTask2.Result;
                    }
                    else
                    {
                        throw e;
                    }
                }
                
                // Credentials are only returned with a user id set, either from the first lookup
                // or from the retry.
                return lCredentials;
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);

            // The caller gets the wrapped task, so an unobserved fault from it is not rethrown by
            // the finalizer.
            return lWrapLoginTask.SuppressFinalizerExceptions();
        }

        public Task Logout(IStreamingServiceCredentials aCredentials, System.Threading.CancellationToken aCancellationToken)
        {
            return iSubscriptionAuthenticator.Logout(aCredentials, aCancellationToken).SuppressFinalizerExceptions();
        }

        /// <summary>
        /// This method is used to retrieve the inner-most exception.  Because an AggregateException
        /// can contain multiple nested exceptions, this basically reduces this returns the last exception
        /// thrown, or the "InnerException" of a non-nested exception is returned instead..
        /// </summary>
        /// <param name="aException"></param>
        /// <returns></returns>
        private Exception GetInnerException(AggregateException aException)
        {
            // The loop assumes at least one inner exception. An AggregateException with no inner
            // exception would make this null and fail on the next line.
            var lRootException = aException.InnerException;
            while(true)
            {
                // The loop follows InnerException links only. For example, an AggregateException
                // holding a wrapper around a NotFoundError yields the NotFoundError. Any sibling
                // exceptions beyond the first are ignored.
                if (lRootException.InnerException == null)
                {
                    break;
                }
                lRootException = lRootException.InnerException;
            }

            return lRootException;
        }

        /// <summary>
        /// This method is used to lookup the user from the SessionId and CountryCode.
        /// This method is used when we first login to because we do not persist the UserId
        /// as a token to be used later for streaming of music.  In that, we need to request
        /// the users information from the SessionId and CountryCode
        /// </summary>
        /// <param name="aSessionId"></param>
        /// <param name="aCountryCode"></param>
        /// <param name="aCancellationToken"></param>
        /// <returns>Task<string> containing the UserId</returns>
        private Task<string> GetAuthenticatedUser(string aSessionId, string aCountryCode, System.Threading.CancellationToken aCancellationToken)
        {
            var lSessionRestRequest = new RestRequest("sessions/{id}", Method.GET);
            // The session id goes both into the path segment and the query string, and the country
            // code goes into the query string.
            lSessionRestRequest.AddParameter("id", aSessionId, ParameterType.UrlSegment);
            lSessionRestRequest.AddParameter("sessionId", aSessionId, ParameterType.QueryString);
            lSessionRestRequest.AddParameter("countryCode", aCountryCode, ParameterType.QueryString);

            return iRestApi.Execute<Session>(lSessionRestRequest, aCancellationToken).ContinueWith(aTask =>
                {
                    // Reading Result rethrows a fault from the request as an AggregateException.
                    // That is the exception the caller unwraps when it looks for NotFoundError.
                    var lSession = aTask.Result.Data;
                    return lSession.UserId;
                }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        private readonly IWatchableThread iWatchableThread;
        private readonly IRestApi iRestApi;
        private readonly ICredentialsSubscription iCredentialsSubscription;
        private readonly CredentialsSubscriptionAuthenticator iSubscriptionAuthenticator;
    }
}

/*
 * Adapts a shared credentials-subscription login to Qobuz and produces QobuzCredentials that carry
 * the user auth token. Login and Logout both hand off to a CredentialsSubscriptionAuthenticator
 * that the constructor builds with the same watchable thread and subscription. Login turns the
 * subscription result into credentials in a continuation on the default task scheduler. Private
 * helpers can read a session's user id through the REST API and unwrap nested exceptions.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using RestSharp;

namespace CyreTro.Qobuz.MediaEndpoint
{
    public class QobuzCredentialsServiceAuthenticator : IStreamingServiceAuthenticator<QobuzCredentials>
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly IRestApi iRestApi;
        private readonly CredentialsSubscriptionAuthenticator iSubscriptionAuthenticator;
        private readonly ICredentialsSubscription iCredentialsSubscription;

        public QobuzCredentialsServiceAuthenticator(
            IWatchableThread aWatchableThread,
            IRestApi aRestApi,
            ICredentialsSubscription aCredentialsSubscription)
        {
            iWatchableThread = aWatchableThread;
            iWatchableThread.Assert();
            iRestApi = aRestApi;
            iCredentialsSubscription = aCredentialsSubscription;
            iSubscriptionAuthenticator = new CredentialsSubscriptionAuthenticator(iWatchableThread, iCredentialsSubscription);
        }

        public Task<QobuzCredentials> Login(CancellationToken aCancellationToken)
        {
            return iSubscriptionAuthenticator.Login(aCancellationToken)
                .ContinueWith(t =>
                              {
                                  // A faulted login is rethrown as its AggregateException, so the
                                  // returned task faults instead of yielding credentials. A
                                  // cancelled login never gets here because of NotOnCanceled,
                                  // which cancels the returned task instead.
                                  if (t.IsFaulted)
                                  {
                                      throw t.Exception;
                                  }

                                  Do.Assert(t.Result.LoginResult != null);
                                  Do.Assert(t.Result.Data != null);

                                  // Only LoginResult is carried over: it becomes the user auth
                                  // token, and the credentials are marked as authenticated.
                                  var qobuzCredentials = new QobuzCredentials()
                                                                  {
                                                                      IsAuthenticated = true,
                                                                      UserAuthToken = t.Result.LoginResult
                                                                  };
                                  return qobuzCredentials;
                              },
                              aCancellationToken,
                              TaskContinuationOptions.NotOnCanceled,
                              TaskScheduler.Default)
                .SuppressFinalizerExceptions();
        }

        /// <summary>
        /// Walks the InnerException chain to its deepest exception. For an AggregateException
        /// wrapping A, which wraps B, it returns B. It reads aException.InnerException without a
        /// null check, so the aggregate must hold at least one inner exception.
        /// </summary>
        private Exception GetInnerException(AggregateException aException)
        {
            Exception e = aException.InnerException;

            while (true)
            {
                if (e.InnerException == null)
                {
                    return e;
                }
                e = e.InnerException;
            }
        }

        public Task Logout(IStreamingServiceCredentials aCredentials, CancellationToken aCancellationToken)
        {
            return iSubscriptionAuthenticator.Logout(aCredentials, aCancellationToken).SuppressFinalizerExceptions();
        }

        private Task<string> GetAuthenticatedUser(string aSessionId, string aCountryCode, CancellationToken aCancellationToken)
        {
            // For session id "abc" and country "GB", the request targets sessions/abc, with
            // sessionId=abc and countryCode=GB sent as query parameters. The id therefore travels
            // both in the path and in the query.
            IRestRequest request = new RestRequest("sessions/{id}", Method.GET);
            request.AddParameter("id", aSessionId, ParameterType.UrlSegment);
            request.AddParameter("sessionId", aSessionId, ParameterType.QueryString);
            request.AddParameter("countryCode", aCountryCode, ParameterType.QueryString);
            
            return iRestApi.Execute<Session>(request, aCancellationToken).ContinueWith(aTask =>
                                          {
                                              // If the request faulted, reading Result throws, so
                                              // the returned task faults. Otherwise the result is
                                              // the deserialised session's UserId.
                                              Session session = aTask.Result.Data;
                                              return session.UserId;                                            
                                          }, 
                                          aCancellationToken,
                                          TaskContinuationOptions.NotOnCanceled,
                                          TaskScheduler.Default);
        }
    }
}

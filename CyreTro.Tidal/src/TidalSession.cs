/*
 * Wraps a REST API so each request carries the current credentials and is retried once after a new
 * login when the service rejects it. Both Execute overloads first set the query parameters. On a
 * matching failure they re-authenticate, rewrite the parameters and run the request again, waiting
 * for the retry inside the continuation. iLock guards the credentials and the shared login task,
 * so requests that fail at the same time join one login instead of each starting their own.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using RestSharp;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    public class TidalSession : IStreamingServiceSession
    {
        readonly IRestApi iRestApi;
        readonly object iLock;
        readonly IStreamingServiceAuthenticator<TidalCredentials> iAuthenticator;
        readonly string iApplicationToken;

        /// <summary>
        /// Holds the login in progress, shared by concurrent ReAuthenticate callers. It is null
        /// when no login is pending.
        /// </summary>
        Task<TidalCredentials> iReauthenticateTask;
        TidalCredentials iCredentials;

        public TidalSession(IRestApi aRestApi, string aApplicationToken, TidalCredentials aCredentials, IStreamingServiceAuthenticator<TidalCredentials> aAuthenticator)
        {
            iApplicationToken = aApplicationToken;
            iRestApi = aRestApi;
            iAuthenticator = aAuthenticator;
            iCredentials = aCredentials;
            iLock = new object();
        }

        public Task<IRestResponse<T>> Execute<T>(IRestRequest aRequest, CancellationToken aCancellationToken)
        {
            AppendParameters(aRequest);

            // With NotOnCanceled, the continuation is skipped if the first call is canceled, and
            // the returned task ends canceled instead of retrying.
            Task<IRestResponse<T>> t = iRestApi.Execute<T>(aRequest, aCancellationToken).ContinueWith(aTask =>
            {
                if (aTask.IsFaulted)
                {
                    if (aTask.Exception.InnerException is RestAuthenticationError)
                    {
                        ReAuthenticate(aCancellationToken);
                        // The parameters must be rewritten, because the request still holds the
                        // session id or token from the failed attempt.
                        AppendParameters(aRequest);

                        Task<IRestResponse<T>> reExecute = iRestApi.Execute<T>(aRequest, aCancellationToken);
                        // Only one retry is made; if it fails, Wait throws and the returned task
                        // faults.
                        reExecute.Wait();
                        return reExecute.Result;
                    }

                    throw aTask.Exception;
                }
                return aTask.Result;
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
            t.SuppressFinalizerExceptions();
            return t;
        }

        public Task<IRestResponse> Execute(IRestRequest aRequest, CancellationToken aCancellationToken)
        {
            AppendParameters(aRequest);

            Task<IRestResponse> t = iRestApi.Execute(aRequest, aCancellationToken).ContinueWith(aTask =>
            {
                if (aTask.IsFaulted)
                {
                    // Unlike the generic overload, a not-found error on a resource starting with
                    // "sessions" is also handled as an authentication failure.
                    if (aTask.Exception.InnerException is RestAuthenticationError ||
                       (aRequest.Resource.StartsWith("sessions") && aTask.Exception.InnerException is NotFoundError))
                    {
                        ReAuthenticate(aCancellationToken);
                        AppendParameters(aRequest);

                        Task<IRestResponse> reExecute = iRestApi.Execute(aRequest, aCancellationToken);
                        reExecute.Wait();
                        return reExecute.Result;
                    }

                    throw aTask.Exception;
                }
                return aTask.Result;
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
            t.SuppressFinalizerExceptions();
            return t;
        }

        /// <summary>
        /// The first caller starts iAuthenticator.Login and stores the task, and callers arriving
        /// before it is cleared reuse that task. The second block clears the shared field if it
        /// still holds that task, so a later failure starts a fresh login. It then waits on Result
        /// and stores the new credentials. If Login fails, Result throws and the retrying request
        /// faults.
        /// </summary>
        void ReAuthenticate(CancellationToken aCancellationToken)
        {
            Task<TidalCredentials> t = null;

            lock(iLock)
            {
                if (iReauthenticateTask == null)
                {
                    iReauthenticateTask = iAuthenticator.Login(aCancellationToken);
                }

                t = iReauthenticateTask;
            }

            lock(iLock)
            {
                if (iReauthenticateTask == t)
                {
                    iReauthenticateTask = null;
                }

                iCredentials = t.Result;
            }
        }

        void AppendParameters(IRestRequest aRequest)
        {
            // Old sessionId, countryCode or token values are removed first, so a retried request
            // does not carry stale values alongside new ones.
            List<string> parmsToRemove = new List<string>
            {
                "sessionId",
                "countryCode",
                "token"
            };

            foreach (string parm in parmsToRemove)
            {
                if (aRequest.Parameters.Any(p => p.Name == parm))
                {
                    aRequest.Parameters.Remove(aRequest.Parameters.Find(p => p.Name == parm));
                }
            }

            lock (iLock)
            {
                // An authenticated session sends its session id, and an unauthenticated one sends
                // the application token; both send the country code.
                if (iCredentials.IsAuthenticated)
                {
                    aRequest.AddParameter("sessionId", iCredentials.SessionId, ParameterType.QueryString);
                    aRequest.AddParameter("countryCode", iCredentials.CountryCode, ParameterType.QueryString);
                }
                else
                {
                    aRequest.AddParameter("token", iApplicationToken, ParameterType.QueryString);
                    aRequest.AddParameter("countryCode", iCredentials.CountryCode, ParameterType.QueryString);
                }
            }
        }

        public bool IsAuthenticated
        {
            get
            {
                lock(iLock)
                {
                    return iCredentials.IsAuthenticated;
                }
            }
        }

        public string UserId
        {
            get
            {
                lock(iLock)
                {
                    return iCredentials.UserId;
                }
            }
        }
    }
}

/*
 * Wraps an IRestApi so each request carries app_id and, when logged in, user_auth_token as query
 * parameters. When a call fails with an authentication error, the session logs in again through
 * the authenticator, rewrites the parameters with the new token and retries the request once; a
 * second failure surfaces from the returned task. Credentials and the pending login task are
 * shared between concurrent calls and guarded by iLock, so parallel failures can reuse a single
 * login.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz
{
    public class QobuzSession : IStreamingServiceSession
    {
        private readonly IRestApi iRestApi;
        private readonly object iLock;
        private readonly IStreamingServiceAuthenticator<QobuzCredentials> iAuthenticator;
        private readonly String iApplicationToken;
        /// <summary>
        /// Login in progress, shared so concurrent callers hitting an auth error wait on the same
        /// login rather than each starting one; null when none is pending.
        /// </summary>
        private Task<QobuzCredentials> iReauthenticateTask;
        private QobuzCredentials iCredentials;

        public QobuzSession(IRestApi aRestApi, String aApplicationToken, QobuzCredentials aCredentials, IStreamingServiceAuthenticator<QobuzCredentials> aAuthenticator)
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

            // The continuation runs on the default scheduler and blocks there during any retry;
            // with NotOnCanceled, a canceled first call cancels the returned task instead of
            // retrying.
            var task = iRestApi.Execute<T>(aRequest, aCancellationToken).ContinueWith(aTask =>
                    {
                        if (aTask.IsFaulted)
                        {
                            if (aTask.Exception.InnerException is RestAuthenticationError)
                            {
                                ReAuthenticate(aCancellationToken);
                                AppendParameters(aRequest);
                                var t = iRestApi.Execute<T>(aRequest, aCancellationToken);
                                // Blocking lets the continuation return a plain result; if the
                                // retry also fails, Wait throws and the returned task faults with
                                // that error, so a request is never tried a third time.
                                t.Wait();
                                return t.Result;
                            }

                            // Other faults are rethrown as the whole AggregateException, so
                            // callers find it nested inside the returned task's exception.
                            throw aTask.Exception;
                        }
                        
                        return aTask.Result;
                    }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
            
            task.SuppressFinalizerExceptions();
            return task;
        }

        public Task<IRestResponse> Execute(IRestRequest aRequest, CancellationToken aCancellationToken)
        {
            AppendParameters(aRequest);

            var task = iRestApi.Execute(aRequest, aCancellationToken).ContinueWith(aTask =>
            {
                if (aTask.IsFaulted)
                {
                    // Unlike the generic overload, a NotFoundError on a resource starting with
                    // sessions is also treated as an expired login and gets the same relogin and
                    // retry.
                    if (aTask.Exception.InnerException is RestAuthenticationError ||
                        (aRequest.Resource.StartsWith("sessions") && aTask.Exception.InnerException is NotFoundError))
                    {
                        ReAuthenticate(aCancellationToken);
                        AppendParameters(aRequest);
                        var t = iRestApi.Execute(aRequest, aCancellationToken);
                        t.Wait();
                        return t.Result;
                    }
                    
                    throw aTask.Exception;
                }

                return aTask.Result;
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
            
            task.SuppressFinalizerExceptions();
            return task;
        }

        private void ReAuthenticate(CancellationToken aCancellationToken)
        {
            Task<QobuzCredentials> t = null;

            lock (iLock)
            {
                // Only the first failing caller starts a login; later ones pick up the same task.
                if (iReauthenticateTask == null)
                {
                    iReauthenticateTask = iAuthenticator.Login(aCancellationToken);
                }
                
                t = iReauthenticateTask;
            }

           // Clearing the field only when it still holds this caller's task keeps a newer login
           // started meanwhile, and clearing it before reading Result means a failed login is not
           // reused, so the next auth error starts a fresh one. Result blocks until the login ends
           // and throws if it failed, leaving iCredentials unchanged.
           lock (iLock)
            {
                if (iReauthenticateTask == t)
                {
                    iReauthenticateTask = null;
                }
                iCredentials = t.Result;
            }
        }

        private void AppendParameters(IRestRequest aRequest)
        {
            // Existing copies are removed first so a retry after relogin replaces the old token
            // instead of sending two; Find removes only the first parameter with each name.
            var exceptParameters = new List<string>() { "app_id", "user_auth_token" };

            foreach (string parm in exceptParameters)
            {
                if (aRequest.Parameters.Any(p => p.Name == parm))
                {
                    aRequest.Parameters.Remove(aRequest.Parameters.Find(p => p.Name == parm));
                }
            }

            lock (iLock)
            {
                // An unauthenticated session sends app_id alone.
                if (iCredentials.IsAuthenticated)
                {
                    aRequest.AddParameter("app_id", iApplicationToken, ParameterType.QueryString);
                    aRequest.AddParameter("user_auth_token", iCredentials.UserAuthToken, ParameterType.QueryString);
                }
                else
                {
                    aRequest.AddParameter("app_id", iApplicationToken, ParameterType.QueryString);
                }
            }
        }

        public bool IsAuthenticated
        {
            get
            {
                lock (iLock)
                {
                    return iCredentials.IsAuthenticated;
                }
            }
        }
    }
}

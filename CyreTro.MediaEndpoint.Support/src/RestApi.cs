/*
 * Turns RestSharp's callback-based ExecuteAsync into tasks and maps HTTP outcomes to exceptions.
 * Each public Execute first calls a private ExecuteTaskAsync, which validates and optionally logs
 * the request and then completes a TaskCompletionSource from either the response callback or
 * cancellation. Execute then chains two continuations. One logs faults; the other runs the
 * CheckResponse methods, so 401, 404 and 412 and any status outside 200, 201, 204 and 304 surface
 * as the exception classes declared below. Parameters named username, password or token are masked
 * whenever parameters are logged.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ohLog;
using RestSharp;
using RestSharp.Extensions;

namespace CyreTro.MediaEndpoint.Support
{
    public sealed class RestApi : IRestApi
    {
        private readonly IRestClient iRestClient;
        private readonly ILog iLog;

        public RestApi(IRestClient aRestClient, ILog aLog)
        {
            iRestClient = aRestClient;
            iLog = aLog;
        }

        public void Log(string aMessage)
        {
            iLog.Write("{0}\n", aMessage);
        }

        /// <summary>
        /// Request validation errors from ExecuteTaskAsync are thrown directly to this caller.
        /// Transport failures and rejected statuses instead fault the returned task.
        /// </summary>
        public Task<IRestResponse<T>> Execute<T>(IRestRequest request, CancellationToken aCancellationToken)
        {
            var task = ExecuteTaskAsync<T>(request, aCancellationToken);

            // This fault-only continuation is not part of the returned chain, and reading
            // t.Exception marks the fault as observed. Nothing is logged if logging is off, the
            // caller cancelled, or the root cause is a RestAuthenticationError.
            task.ContinueWith(t =>
            {
                if (!(t.Exception.GetBaseException() is RestAuthenticationError) && !aCancellationToken.IsCancellationRequested && LoggingEnabled)
                {
                    Log(string.Format("Rest exception: {0}\n{1}\n", t.Exception, FormatRequest(request)));
                }
            },
                              TaskContinuationOptions.OnlyOnFaulted);

            // With NotOnCanceled and the token, a cancelled request yields a cancelled task and
            // the check never runs. If the request faulted, reading aTask.Result rethrows its
            // error inside an AggregateException, which faults the returned task.
            return task.ContinueWith<IRestResponse<T>>(aTask =>
            {
                var response = aTask.Result;
                CheckResponseTyped(response);

                return response;
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Untyped twin of Execute&lt;T&gt;. Because the response goes through
        /// CheckResponseUntyped, a 412 raises the non-generic RestConcurrencyViolationError.
        /// </summary>
        public Task<IRestResponse> Execute(IRestRequest request, CancellationToken aCancellationToken)
        {
            var task = ExecuteTaskAsync(request, aCancellationToken);

            task.ContinueWith(t =>
            {
                if (!(t.Exception.GetBaseException() is RestAuthenticationError) && !aCancellationToken.IsCancellationRequested && LoggingEnabled)
                {
                    Log(string.Format("Rest exception: {0}\n{1}\n", t.Exception, FormatRequest(request)));
                }
            },
                TaskContinuationOptions.OnlyOnFaulted);


            return task.ContinueWith<IRestResponse>(aTask =>
            {
                var response = aTask.Result;
                CheckResponseUntyped(response);

                return response;
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }
        
        /// <summary>
        /// The response callback and the token registration race to complete a single
        /// TaskCompletionSource. Try* calls let whichever finishes first win, and the later call
        /// does nothing.
        /// </summary>
        private Task<IRestResponse> ExecuteTaskAsync(IRestRequest request, CancellationToken token)
        {
            // This is thrown synchronously, before any task exists.
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // A request with a null parameter or a null value is logged even when logging is off,
            // so the entry can be found, and is then rejected before sending.
            var invalidParam = request.Parameters.Any(p => p == null || p.Value == null);
            if (LoggingEnabled || invalidParam)
            {
                // write out a list of the request parameters if logging
                Log(string.Format("Request: {0} {1} [{2}]", request.Method, request.Resource, 
                    string.Join(",", 
                    request.Parameters.Select(p => string.Format("{0} {1}", p.Name, LoggedValue(p))))));
            }
            if (invalidParam)
            {
                throw new ArgumentNullException("Parameter or value is null, check log for details");
            }
            

            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();

            try
            {
                // The handle is kept so that cancellation can abort the in-flight call.
                var async = iRestClient.ExecuteAsync(request, (response, c) =>
                {
                    try
                    {
                        // Cancellation is checked first, so a response that arrives after the
                        // caller cancelled never completes the task as a success.
                        if (token.IsCancellationRequested)
                        {
                            taskCompletionSource.TrySetCanceled();
                        }
                        else if (response == null)
                        {
                            taskCompletionSource.TrySetException(new RestError("No Response Received", null));
                        }
                        else if (response.StatusCode == HttpStatusCode.NotModified || response.StatusCode == HttpStatusCode.PreconditionFailed)
                        {
                            // 304 and 412 pass through as results even if an error is attached.
                            // CheckResponse then accepts 304 and turns 412 into a concurrency
                            // error.
                            taskCompletionSource.TrySetResult(response);
                        }
                        else if (response.ErrorException != null)
                        {
                            taskCompletionSource.TrySetException(response.ErrorException);
                        }
                        else if (response.ResponseStatus != ResponseStatus.Completed)
                        {
                            taskCompletionSource.TrySetException(response.ResponseStatus.ToWebException());
                        }
                        else
                        {
                            taskCompletionSource.TrySetResult(response);
                        }
                    }
                    catch (Exception e)
                    {
                        taskCompletionSource.TrySetException(e);
                    }
                });

                // If the token is already cancelled, Register runs this callback at once. If a
                // response completed the task first, TrySetCanceled does nothing.
                var registration = token.Register(() =>
                {
                    async.Abort();
                    taskCompletionSource.TrySetCanceled();
                });
                // Releases the registration once the task finishes in any state.
                taskCompletionSource.Task.ContinueWith(t => registration.Dispose());
            }
            catch (Exception e)
            {
                // A synchronous throw from ExecuteAsync or Register becomes a faulted task instead
                // of escaping from Execute.
                taskCompletionSource.TrySetException(e);
            }

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Typed counterpart of ExecuteTaskAsync, with the same validation, logging, status
        /// handling and cancellation.
        /// </summary>
        private Task<IRestResponse<T>> ExecuteTaskAsync<T>(IRestRequest request, CancellationToken token)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var invalidParam = request.Parameters.Any(p => p == null || p.Value == null);
            if (LoggingEnabled || invalidParam)
            {
                // write out a list of the request parameters if logging
                Log(string.Format("Request: {0} {1} [{2}]", request.Method, request.Resource,
                    string.Join(",",
                    request.Parameters.Select(p => string.Format("{0} {1}", p.Name, LoggedValue(p))))));
            }
            if (invalidParam) 
            {
                throw new ArgumentNullException("Parameter or value is null, check log for details");
            }

            var taskCompletionSource = new TaskCompletionSource<IRestResponse<T>>();

            try
            {
                var async = iRestClient.ExecuteAsync<T>(request, (response, c) =>
                {
                    try
                    {
                        if (token.IsCancellationRequested)
                        {
                            taskCompletionSource.TrySetCanceled();
                        }
                        else if (response == null)
                        {
                            taskCompletionSource.TrySetException(new RestError("No Response Received", null));
                        }
                        else if (response.StatusCode == HttpStatusCode.NotModified || response.StatusCode == HttpStatusCode.PreconditionFailed)
                        {
                            taskCompletionSource.TrySetResult(response);
                        }
                        else if (response.ErrorException != null)
                        {
                            taskCompletionSource.TrySetException(response.ErrorException);
                        }
                        else if (response.ResponseStatus != ResponseStatus.Completed)
                        {
                            taskCompletionSource.TrySetException(response.ResponseStatus.ToWebException());
                        }
                        else
                        {
                            taskCompletionSource.TrySetResult(response);
                        }
                    }
                    catch (Exception e)
                    {
                        taskCompletionSource.TrySetException(e);
                    }
                });

                var registration = token.Register(() =>
                {
                    async.Abort();
                    taskCompletionSource.TrySetCanceled();
                });
                taskCompletionSource.Task.ContinueWith(t => registration.Dispose());
            }
            catch (Exception e)
            {
                taskCompletionSource.TrySetException(e);
            }

            return taskCompletionSource.Task;
        }

        public bool LoggingEnabled { get; set; }

        /// <summary>
        /// Checks run in this order: 401, 404, 412, then an attached error (except on 304), then
        /// any status outside 200, 201, 204 and 304. When logging is on, the response is logged
        /// first.
        /// </summary>
        private void CheckResponseUntyped(IRestResponse aResponse)
        {
            if (LoggingEnabled)
            {
                var byteCount = 0;

                if (aResponse.RawBytes != null)
                {
                    byteCount = aResponse.RawBytes.Count();
                }

                Log(string.Format("Response from {0} : {1}, {2}, {3}",
                    aResponse.ResponseUri,
                    aResponse.StatusCode,
                    byteCount,
                    aResponse.ErrorException));
            }
         
            if (aResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new RestAuthenticationError();
            }

            if (aResponse.StatusCode == HttpStatusCode.NotFound)
            {
                throw new NotFoundError();
            }

            if (aResponse.StatusCode == HttpStatusCode.PreconditionFailed)
            {
                throw new RestConcurrencyViolationError(aResponse);
            }

            if (aResponse.ErrorException != null && aResponse.StatusCode != HttpStatusCode.NotModified)
            {
                var message = "Error retrieving response.  Check inner details for more info.";
                throw new RestError(message, aResponse.ErrorException);
            }

            // Example: a 500 with no attached error throws a RestError whose message includes
            // InternalServerError; a 202 fails here too.
            if (aResponse.StatusCode != HttpStatusCode.OK && aResponse.StatusCode != HttpStatusCode.NoContent && aResponse.StatusCode != HttpStatusCode.Created && aResponse.StatusCode != HttpStatusCode.NotModified)
            {
                var message = string.Format("Error retrieving response.  Status code {0}, description: {1}", aResponse.StatusCode, aResponse.StatusDescription);
                throw new RestError(message, null);
            }
        }

        /// <summary>
        /// 412 is checked before delegating, so the generic error carries the typed response. On
        /// this path the response logging in CheckResponseUntyped is skipped.
        /// </summary>
        private void CheckResponseTyped<T>(IRestResponse<T> aResponse)
        {
            if (aResponse.StatusCode == HttpStatusCode.PreconditionFailed)
            {
                throw new RestConcurrencyViolationError<T>(aResponse);
            }

            CheckResponseUntyped(aResponse);
        }

        private static object LoggedValue(Parameter aParameter)
        {
            if (aParameter.Name == "username" || aParameter.Name == "password" || aParameter.Name == "token")
            {
                return "XXX";
            }

            return aParameter.Value;
        }

        /// <summary>
        /// Produces METHOD resource( followed by each parameter and a trailing comma, with masked
        /// names written as name=XXX. For example, a single token parameter gives GET
        /// items(token=XXX,).
        /// </summary>
        private string FormatRequest(IRestRequest aRequest)
        {
            var builder = new StringBuilder();

            builder.AppendFormat("{0} {1}(", aRequest.Method, aRequest.Resource);

            foreach (var parameter in aRequest.Parameters)
            {
                var param = parameter.ToString();
                if (parameter.Name == "username" || parameter.Name == "password" || parameter.Name == "token")
                {
                    param = parameter.Name + "=XXX";
                }

                builder.AppendFormat("{0},", param);
            }

            builder.Append(")");

            return builder.ToString();
        }
    }

    /// <summary>
    /// Thrown by CheckResponseUntyped for a 401 response.
    /// </summary>
    public class RestAuthenticationError : Exception
    {
        public RestAuthenticationError()
        {
        }
    }

    public class NotFoundError : Exception
    {
        public NotFoundError()
        {
        }
    }

    /// <summary>
    /// Covers no response, an attached transport error kept as the inner exception, or an
    /// unexpected status.
    /// </summary>
    public class RestError : Exception
    {
        public RestError()
        {
        }

        public RestError(string aMessage, Exception aInnerException)
            : base(aMessage, aInnerException)
        {
        }
    }

    /// <summary>
    /// Thrown for a 412 response; Response holds that response.
    /// </summary>
    public class RestConcurrencyViolationError : Exception
    {
        public RestConcurrencyViolationError(IRestResponse aResponse)
        {
            Response = aResponse;
        }

        public IRestResponse Response { get; private set; }
    }

    /// <summary>
    /// Thrown by CheckResponseTyped; exposes the response both untyped and typed.
    /// </summary>
    public class RestConcurrencyViolationError<T> : RestConcurrencyViolationError
    {
        public RestConcurrencyViolationError(IRestResponse<T> aResponse)
            : base(aResponse)
        {
            TypedResponse = aResponse;
        }

        public IRestResponse<T> TypedResponse { get; private set; }
    }
}

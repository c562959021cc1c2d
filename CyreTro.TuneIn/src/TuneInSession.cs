/*
 * Wraps a REST client so every TuneIn request carries the session's credentials and standard query
 * parameters. Both Execute paths first call AppendParameters. It moves any query string embedded
 * in the resource into real parameters, drops earlier copies of the standard ones, and adds fresh
 * values from the credentials before the request is handed to the client. A single lock guards the
 * shared credentials object, so property accessors and parameter building never see it
 * half-updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using RestSharp;

namespace CyreTro.TuneIn
{
	/// <summary>
    /// TuneIn session.
	/// </summary>
	public class TuneInSession : IStreamingServiceSession
	{
		private readonly IRestApi iRestApi;
		/// <summary>
		/// Guards every read and write of iCredentials, including the reads in AppendParameters, so
		/// a request never mixes values from two credential updates.
		/// </summary>
		private readonly object iLock;
		private TuneInCredentials iCredentials;

		/// <summary>
		/// Initializes a new instance of the <see cref="TuneInSession"/> class.
		/// </summary>
		/// <param name="aRestApi">The rest API.</param>
		/// <param name="aApplicationToken">The application token.</param>
		/// <param name="aCredentials">The credentials.</param>
		public TuneInSession(IRestApi aRestApi, string aApplicationToken, TuneInCredentials aCredentials)
		{
			iRestApi = aRestApi;
			iCredentials = aCredentials;
			iLock = new object();
		}

		/// <summary>
		/// Gets a value indicating whether this instance is authenticated.
		/// </summary>
		/// <value>
		/// true if this instance is authenticated; otherwise, false.
		/// </value>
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

		/// <summary>
		/// Gets or sets the username.
		/// </summary>
		/// <value>
		/// The username.
		/// </value>
		public string Username
		{
			get
			{
				lock (iLock)
				{
					return iCredentials.Username;
				}
			}
			set
			{
				lock (iLock)
				{
					iCredentials.Username = value;
				}
			}
		}

		/// <summary>
		/// Sets the password.
		/// </summary>
		/// <value>
		/// The password.
		/// </value>
		public string Password
		{
			set
			{
				lock(iLock)
				{
					iCredentials.Password = value;
					// Supplying a password marks the credentials as authenticated, which is what
					// later lets AppendParameters send the password on requests that ask for it.
					iCredentials.IsAuthenticated = true;
				}
			}
		}

		/// <summary>
		/// Gets the access token.
		/// </summary>
		/// <value>
		/// The access token.
		/// </value>
		public string AccessToken
		{
			get
			{
				lock (iLock)
				{
					return iCredentials.AccessToken;
				}
			}
		}

	    /// <summary>
	    /// Executes the specified request.
	    /// </summary>
	    /// <param name="aRequest">The request.</param>
	    /// <param name="aCancellationToken">The cancellation token.</param>
	    /// <returns>The rest response.</returns>
	    public Task<IRestResponse> Execute(IRestRequest aRequest, CancellationToken aCancellationToken)
		{
			return Execute(aRequest, aCancellationToken, false);
		}

        /// <summary>
        /// Executes the specified request.
        /// </summary>
        /// <param name="aRequest">The request.</param>
        /// <param name="aCancellationToken">The cancellation token.</param>
        /// <param name="aPasswordRequired">If the password is required.</param>
        /// <returns>The rest response.</returns>
	    public Task<IRestResponse> Execute(IRestRequest aRequest, CancellationToken aCancellationToken, bool aPasswordRequired)
        {
            AppendParameters(aRequest, aPasswordRequired);

			// The continuation rethrows a fault so the returned task faults too, and otherwise
			// passes the response through. With NotOnCanceled, it is canceled rather than run when
			// the request task is canceled.
			var response = iRestApi.Execute(aRequest, aCancellationToken).ContinueWith(aTask =>
			{
				if (aTask.IsFaulted)
				{
					throw aTask.Exception;
				}
				return aTask.Result;
			}, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default); // ensure calling thread releases unobserved exceptions

            response.SuppressFinalizerExceptions();

            return response;
		}

	    /// <summary>
		/// Executes the specified request.
		/// </summary>
		/// <typeparam name="T">Type of response expected.</typeparam>
		/// <param name="aRequest">The request.</param>
		/// <param name="aCancellationToken">The cancellation token.</param>
		/// <returns>The response.</returns>
		public Task<IRestResponse<T>> Execute<T>(IRestRequest aRequest, CancellationToken aCancellationToken)
		{
            return Execute<T>(aRequest, aCancellationToken, false);
		}

        /// <summary>
        /// Executes the specified request.
        /// </summary>
        /// <typeparam name="T">Type of response expected.</typeparam>
        /// <param name="aRequest">The request.</param>
        /// <param name="aCancellationToken">The cancellation token.</param>
        /// <param name="aPasswordRequired">If the password is required.</param>
        /// <returns>The response.</returns>
        public Task<IRestResponse<T>> Execute<T>(IRestRequest aRequest, CancellationToken aCancellationToken, bool aPasswordRequired)
        {
            AppendParameters(aRequest, aPasswordRequired);
            
	        // Unlike the non-generic path there is no continuation here: the client's typed task
	        // goes straight through SuppressFinalizerExceptions, whose result is returned.
	        var response = iRestApi.Execute<T>(aRequest, aCancellationToken);

            return response.SuppressFinalizerExceptions();
        }

		internal void AppendParameters(IRestRequest aRequest, bool aPasswordRequired)
		{
			List<string>parms = new List<string>()
			{
			    "partnerId",
			    "render",
			    "username",
			    "locale",
			    "formats"
			};

			// Splits an embedded query off the resource, so Browse.ashx?c=music becomes resource
			// Browse.ashx plus query parameter c=music. This must happen before the resource
			// comparison below, which matches only the bare name.
			string []Resources = aRequest.Resource.Split(new char[]{'?'});
			aRequest.Resource = Resources[0];

			// Only a resource with exactly one question mark has its query moved into parameters,
			// and each pair is split on '=' into a name and a value.
			if(Resources.Length==2)
			    foreach(string param in Resources[1].Replace("?", string.Empty).Split(new char[]{'&'}))
			    {
			        string [] keyValue = param.Split(new char[]{'='});

			        aRequest.AddParameter(keyValue[0], keyValue[1], ParameterType.QueryString);
			    }

			// Removes an existing parameter for each standard name before it is re-added, so
			// executing the same request again leaves one copy of each instead of duplicates.
			foreach (string parm in parms)
			    if (aRequest.Parameters.Any(p => p.Name == parm))
			        aRequest.Parameters.Remove(aRequest.Parameters.Find(p => p.Name == parm));

		    lock (iLock)
		    {
                // The username is added only when set, and the password only when the credentials
                // are authenticated and the caller passed aPasswordRequired as true.
                if (!string.IsNullOrEmpty(iCredentials.Username))
                    aRequest.AddParameter("username", iCredentials.Username, ParameterType.QueryString);

                if (iCredentials.IsAuthenticated && aPasswordRequired)
                    aRequest.AddParameter("password", iCredentials.Password, ParameterType.QueryString);

                aRequest.AddParameter("partnerId", iCredentials.AccessToken, ParameterType.QueryString);
                aRequest.AddParameter("render", "json", ParameterType.QueryString);
                aRequest.AddParameter("locale", iCredentials.Locale, ParameterType.QueryString);

                // Formats are added only for browse and describe calls, compared against the
                // resource already stripped of its query.
                if (aRequest.Resource == "Browse.ashx" || aRequest.Resource == "Describe.ashx")
                    aRequest.AddParameter("formats", "mp3,aac,ogg,hls", ParameterType.QueryString);
            }

		    // Asks the server for a compressed response.
		    aRequest.AddHeader("Accept-Encoding", "gzip,deflate");			
		}
	}
}

/*
 * Adapts TuneIn to the streaming-service interface. It reads and writes the TuneIn username
 * through the app tab's platform runner options, and it interprets the credential Status and Data
 * strings to tell login states apart. Status messages are read as JSON first, and otherwise
 * reduced to an HTML title or to a shortened form of the raw text. CreateEndpoint builds fresh
 * session options, a REST client, an authenticator and a factory on each call. It then reports
 * either the created proxy endpoint or a single flattened error message through the two callbacks.
 */
using CyreTro.Os.App;
using CyreTro.TuneIn.MediaEndpoint;
using CyreTro.MediaEndpoint.Support;
using CyreTro.TuneIn;
using ohLog;
using CyreTro.Runner.Framework;
using System;
using System.Threading;
using Peldevio.KazooLib.Lib;
using ohApp = CyreTro.Os.App;
using ohJson = CyreTro.Os.App;
using System.Text.RegularExpressions;
using RestSharp;

namespace Peldevio.KazooLib.Services
{
	public class TuneInService: IStreamingService
	{
		public const string kDefaultUsername = "exampleuser";
        
		private static string kCssClass = "view-tunein";
        public static string kServiceId = "tunein.com";
		private static string kServiceName = "TuneIn";

        private readonly AppTab iAppTab;
        private readonly ILog iLog;
        
		public TuneInService(AppTab aAppTab, ILog aLog)
		{
			iAppTab = aAppTab;
            iLog = aLog;
		}

		public string TopLevelCssClass { get { return kCssClass; } }
		public string ServiceName { get { return kServiceName; } }
		public string ServiceId { get { return kServiceId; } }

		public string GetUsername()
		{   // TuneIn requires the Username - unlike Tidal and Qobuz
			return iAppTab.PlatformRunnerOptions.WatchableTuneInUserNameOption.Value;
		}

		public void SetUsername(string aUsername)
		{   // TuneIn requires the Username - unlike Tidal and Qobuz
			iAppTab.PlatformRunnerOptions.SetTuneInUserNameOption.Invoke(aUsername);
		}

		public string FormatStatusMessage(string aMessage) 
		{   // The status code contains the userMessage entry
			try
			{
				ohJson.JsonValue json = ohJson.JsonParser.Parse(aMessage);
				// If the text is not JSON, or is JSON but not an object so the cast yields null
				// and indexing throws, control drops into the fallback below.
				string msg = ((json as ohJson.JsonObject)["userMessage"]).ToString();
				return msg;
			}
			catch 
			{
				string msg = aMessage;
				string pattern = "<title>(.*)</title>"; 
				RegexOptions options = RegexOptions.IgnoreCase;

				// The greedy capture without Singleline only matches a title on one line, and it
				// runs to the last closing tag on that line; for example "<title>Down</title>"
				// gives "Down".
				if (Regex.IsMatch(msg, pattern, options))
				{
					msg = Regex.Match(msg, pattern, options).Groups[1].Value;
				}
				else if (msg.Length > 250)
				{   // do not overload the status line with the 'maintenance page' etc.
					// This is reached only when there is no title, and text of 250 characters or
					// fewer passes through unchanged.
					msg = aMessage.Substring(0, 250);
				}

				return msg;
			}
		}

		// status and data info
		public bool IsInvalidLogin(ohApp.ICredentials aCredentials) 
		{   // 'Sign-in correct but premium fails'
			try
			{
				// A null or empty status counts as a valid login, and so does any parse failure,
				// through the catch below.
				if (String.IsNullOrEmpty(aCredentials.Status))
					return false;

				ohJson.JsonValue json = ohJson.JsonParser.Parse(aCredentials.Status);
				string status = ((json as ohJson.JsonObject)["status"]).ToString();

				// Only a status whose text form is exactly "401" is reported as an invalid login.
				return (status == "401");
			}
			catch { return false; }
		}

		public bool IsIncompleteLogin(ohApp.ICredentials aCredentials) 
		{   // 'Sign-in not yet completed'
			// Null and empty Data both count as an incomplete sign-in.
			return (String.IsNullOrEmpty(aCredentials.Data));
		}	

		public void CreateEndpoint(ohApp.ICredentialsSubscription aCredentialsSubscription,
				CancellationToken aCancellationToken,
				Action<ohApp.IProxyMediaEndpoint> aCallback, Action<string> aErrorCallback)
		{
			var credentials = aCredentialsSubscription.Credentials.Value;

			// need to (re)create these with each invocation!
			var options = new TuneInSessionOptions(String.Empty);
			// The REST client is rooted at the BaseUri of the options built just above, and the
			// same options object is handed to the factory.
			var restApi = new RestApi(new RestClient(options.BaseUri), iLog);
			var authenticator = new TuneInCredentialsServiceAuthenticator(iAppTab.Network, aCredentialsSubscription);
			var factory = new TuneInMediaEndpointFactory(authenticator, iAppTab.Network.TagManager, 
			                                             iAppTab.Network, iLog, restApi, options);

			factory.Create(aCancellationToken, (endpoint) =>
			{
				aCallback(endpoint);
			}, (error) =>
			{
				// The user log gets the full exception text, including any inner exceptions, while
				// the callback gets only a message.
				UserLog.Instance.Write("TuneIn session login task returned an error: " + error.ToString());

				var msg = error.Message;
				// This unwraps nested AggregateExceptions and keeps the deepest non-null message.
				// For example, an AggregateException wrapping a timeout error yields "timeout". If
				// an inner exception is null, the loop ends with the outer message kept.
				while (error is AggregateException)
				{
					error = error.InnerException;
					if (error != null)
						msg = error.Message;
				}
				aErrorCallback("Login to TuneIn failed with error: " + msg);
			}
			            );

		}
	}
}

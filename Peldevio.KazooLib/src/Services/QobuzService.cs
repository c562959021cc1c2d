/*
 * Exposes Qobuz as a streaming service: fixed identity strings, a username kept in the app's
 * runner options, parsing of credential status text, and creation of a media endpoint.
 * CreateEndpoint turns the credentials' data into session options, builds one REST client from
 * them, and passes both with an authenticator to a factory. The factory reports either an endpoint
 * or an error through the caller's callbacks, and errors are logged and unwrapped before being
 * shown to the user.
 */
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Threading;

using RestSharp;

using ohLog;

using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Qobuz;
using CyreTro.Qobuz.MediaEndpoint;

namespace Peldevio.KazooLib.Services
{
    public class QobuzService : IStreamingService
    {
        private static string kCssClass = "view-qobuz";
        public static string kServiceId = "qobuz.com";
        private static string kServiceName = "Qobuz";

        private readonly AppTab     iAppTab;
        private readonly ILog       iLog;
        
        public QobuzService(AppTab aAppTab, ILog aLog)
        {
            iAppTab     = aAppTab;
            iLog        = aLog;
        }

        public string TopLevelCssClass
        {
            get { return kCssClass; }
        }

        public string ServiceName
        {
            get { return kServiceName; }
        }

        public string ServiceId
        {
            get { return kServiceId; }
        }
        
        public string GetUsername()
        {
            return iAppTab.PlatformRunnerOptions.WatchableQobuzUserNameOption.Value;
        }

        public void SetUsername(string aUsername)
        {
            // The name is written through the options' setter action, while GetUsername reads the
            // watchable option, so both methods must use the same underlying option.
            iAppTab.PlatformRunnerOptions.SetQobuzUserNameOption.Invoke(aUsername);
        }
        
        /// <summary>
        /// Prefers the JSON "userMessage" field; otherwise uses an HTML title, or the raw text cut
        /// to 250 characters.
        /// </summary>
        public string FormatStatusMessage(string aMessage)
        {
            try
            {
                var statusJson = JsonParser.Parse(aMessage);
                // If the parsed value is not a JSON object, the cast gives null and the lookup
                // throws, so the plain-text fallback below runs.
                var userMessage = ((statusJson as CyreTro.Os.App.JsonObject)["userMessage"]).ToString();
                return userMessage;
            }
            catch
            {
                var s = aMessage;
                var titleOutputPattern = "<title>(.*)</title>";
                var compilerFlags = RegexOptions.IgnoreCase;
                // The match is greedy and '.' stops at line breaks, so the title must sit on one
                // line; "<html><title>Service Unavailable</title></html>" gives "Service
                // Unavailable".
                if (Regex.IsMatch(s, titleOutputPattern, compilerFlags))
                {
                    s = Regex.Match(s, titleOutputPattern, compilerFlags).Groups[1].Value;
                }
                else if (s.Length > 250)
                {
                    // A 400-character body becomes its first 250 characters; a message without a
                    // title and at most 250 characters is returned unchanged.
                    s = aMessage.Substring(0,250);
                }
                return s;
            }
        }

        /// <summary>
        /// Only a JSON status of "401" counts as an invalid login; empty or unparsable status is
        /// treated as not invalid.
        /// </summary>
        public bool IsInvalidLogin(ICredentials aCredentials)
        {
            try
            {
                if (string.IsNullOrEmpty(aCredentials.Status))
                {
                    return false;
                }

                var statusJson = JsonParser.Parse(aCredentials.Status);
                // Any failure here, such as a non-object body, is caught below and reported as a
                // valid login.
                var status = ((statusJson as CyreTro.Os.App.JsonObject)["status"]).ToString();
                return status == "401";
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Credentials with no data are incomplete, since the session options are built from that
        /// data.
        /// </summary>
        public bool IsIncompleteLogin(ICredentials aCredentials)
        {
            return string.IsNullOrEmpty(aCredentials.Data);
        }

        public void CreateEndpoint(ICredentialsSubscription aCredentialsSubscription, CancellationToken aCancellationToken, Action<IProxyMediaEndpoint> aCallback, Action<string> aErrorCallback)
        {
            // The credentials are read once here for the session options, but the authenticator
            // gets the subscription itself rather than this snapshot.
            var credentials = aCredentialsSubscription.Credentials.Value;

            // The labels are positional constructor arguments, so their order must match the
            // Localisation parameters.
            var qobuzLocalisation = new Localisation(
                "Artists",
                "Albums",
                "Playlists",
                "Tracks",
                "Favourite Artists",
                "Favourite Albums",
                "Favourite Playlists",
                "Favourite Tracks",
                "Purchased Albums",
                "Purchased Tracks",
                "My Playlists");

            // The session options come from the credentials' Data, the field IsIncompleteLogin
            // checks for being empty; they also supply the REST base URI.
            var qobuzSessionOptions = new QobuzSessionOptions(credentials.Data);

            // The authenticator and the factory share this one RestApi, so both talk to the same
            // base URI.
            var restApi = new RestApi(new RestClient(qobuzSessionOptions.BaseUri), iLog);

            var authenticator = new QobuzCredentialsServiceAuthenticator(iAppTab.Network, restApi, aCredentialsSubscription);
            var factory = new QobuzMediaEndpointFactory(
                authenticator,
                iAppTab.Network.TagManager,
                iAppTab.Network,
                qobuzLocalisation,
                iLog,
                restApi,
                qobuzSessionOptions);

            // On success the endpoint is handed straight to the caller; on failure the full
            // exception is written to the user log before the shorter message goes to the error
            // callback.
            factory.Create(
                aCancellationToken,
                (endpoint) => aCallback(endpoint),
                (error) =>
                {
                    CyreTro.Runner.Framework.UserLog.Instance.Write("Qobuz session login task returned an error: " + error.ToString());

                    var errorString = error.Message;
                    // Unwraps nested AggregateExceptions so the user sees the innermost message; a
                    // null inner exception keeps the last message found.
                    while (error is AggregateException)
                    {
                        // The loop ends once the current error is not an AggregateException,
                        // including when it becomes null, since null fails the type test.
                        error = error.InnerException;
                        if (error != null)
                        {
                            errorString = error.Message;
                        }
                    }
                    aErrorCallback("Login to Qobuz failed with error: " + errorString);
                }
            );
        }
    }
}

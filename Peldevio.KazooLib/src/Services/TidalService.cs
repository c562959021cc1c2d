/*
 * Implements the Tidal streaming service. It reports fixed identifiers, reads and writes the Tidal
 * user name through the platform runner options, and interprets the status JSON stored in
 * credentials. It also turns raw error text into something short enough to show a user.
 * CreateEndpoint builds the session options, REST client and credentials authenticator, and hands
 * them to a media endpoint factory. It then reports either the resulting endpoint or a flattened
 * error message through the caller's callbacks.
 */
using System;
using System.Threading;
using CyreTro.Os.App;
using CyreTro.MediaPlayer;
using CyreTro.MediaPlayer.MediaServer;
using CyreTro.MediaPlayer.MediaServer.Net;
using CyreTro.Runner.Framework;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;

using CyreTro.Tidal.MediaEndpoint;
using CyreTro.Tidal;
using CyreTro.MediaEndpoint.Support;
using RestSharp;
using ohLog;

namespace Peldevio.KazooLib.Services
{
    public class TidalService : IStreamingService
    {
        readonly AppTab iAppTab;
        readonly ILog iLog;
        readonly string iInstallId;

        static string kCssClass = "view-tidal";
        /// <summary>
        /// Public so that other code can match credentials and endpoints to this service; ServiceId
        /// returns the same value.
        /// </summary>
        public static string kServiceId = "tidalhifi.com";
        static string kServiceName = "Tidal";		
        static string kApplicationToken = "YOUR_TIDAL_APPLICATION_TOKEN";

        public TidalService(AppTab aAppTab, string aInstallId, ILog aLog)
        {
            iAppTab = aAppTab;
            iInstallId = aInstallId;
            iLog = aLog;
        }

        public string TopLevelCssClass
        {
            get
            {
                return kCssClass;
            }
        }

        public string ServiceName
        {
            get
            {
                return kServiceName;
            }
        }

        public string ServiceId
        {
            get
            {
                return kServiceId;
            }
        }

        public string GetUsername()
        {
            return iAppTab.PlatformRunnerOptions.WatchableTidalUserNameOption.Value;
        }

        public void SetUsername(string aUsername)
        {
            iAppTab.PlatformRunnerOptions.SetTidalUserNameOption.Invoke(aUsername);
        }

        // takes the error message of the form
        // "Response status code does not indicate success: 401 (The requested content does not exist). Response: \n{\"status\":401,\"subStatus\":2001,\"userMessage\":\"You are not authorized to access this resource. Invalid user name and/or password.\"}"
        // and extracts "You are not authorized to access this resource. Invalid user name and/or password ". If no user message is present, returns
        // a truncated message
        public string FormatStatusMessage(string aMessage)
        {
            // attempt to extract user message
            try
            {
                // Any failure here drops into the catch and the fallback below, whether the text
                // is not JSON, is not an object or has no userMessage key.
                var json = JsonParser.Parse(aMessage);
                var status = (json as CyreTro.Os.App.JsonObject)["userMessage"].ToString();
                return status;
            }
            catch
            {
                var message = aMessage;

                // For HTML error pages the page title is used, so "<title>Bad Gateway</title>"
                // yields "Bad Gateway". Other text is cut to its first 250 characters, and shorter
                // text is returned unchanged.
                var regex = "<title>(.*)</title>";
                var options = System.Text.RegularExpressions.RegexOptions.IgnoreCase;
                if (System.Text.RegularExpressions.Regex.IsMatch(message, regex, options))
                {
                    message = System.Text.RegularExpressions.Regex.Match(message, regex, options).Groups[1].Value;
                }
                else if (message.Length > 250)
                {
                    message = aMessage.Substring(0, 250);
                } 
                
                return message;
            }
        }

        /// <summary>
        /// A login counts as invalid only when the credentials status is JSON whose status field
        /// reads 401. An empty status, or one that fails to parse, counts as not invalid.
        /// </summary>
        public bool IsInvalidLogin(ICredentials aCredentials)
        {
            try
            {
                if (string.IsNullOrEmpty(aCredentials.Status))
                {
                    return false;
                }

                var json = JsonParser.Parse(aCredentials.Status);
                var status = (json as CyreTro.Os.App.JsonObject)["status"].ToString();

                return status == "401";
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A login is incomplete when the credentials carry no data string at all, whether null or
        /// empty.
        /// </summary>
        public bool IsIncompleteLogin(ICredentials aCredentials)
        {
            return string.IsNullOrEmpty(aCredentials.Data);
        }

        public void CreateEndpoint(
            ICredentialsSubscription aCredentialsSubscription, 
            CancellationToken aCancellationToken, 
            Action<IProxyMediaEndpoint> aCallback,
            Action<string> aErrorCallback)
        {
            var credentials = aCredentialsSubscription.Credentials.Value;
            var applicationToken = kApplicationToken;
            var systemIdentifier = credentials.Data;

            var deviceId = iInstallId;

            // Fixed English labels handed to the endpoint factory as its category names.
            var localisation = new Localisation("Artists",
                                                "Albums",
                                                "Playlists",
                                                "Tracks",
                                                "Favourite Artists",
                                                "Favourite Albums",
                                                "Favourite Playlists",
                                                "Favourite Tracks",
                                                "My Playlists");

            var options = new CyreTro.Tidal.TidalSessionOptions(applicationToken, deviceId);
            // One REST client is shared by the authenticator and the factory, and it points at the
            // base URI from the same session options.
            var restClient = new RestApi(new RestClient(options.BaseUri), iLog);
        	var authenticator = new TidalCredentialsServiceAuthenticator(iAppTab.Network, restClient, aCredentialsSubscription);
            var factory = new TidalMediaEndpointFactory(authenticator, iAppTab.Network.TagManager, iAppTab.Network, localisation, iLog, restClient, options);

            // On success the endpoint is forwarded unchanged. On failure the full error is logged
            // and only the innermost message is reported to the caller.
            factory.Create(aCancellationToken, endpoint =>
                           {
                               aCallback(endpoint);
                           }, error =>
                           {
                               UserLog.Instance.Write("Tidal session login task returned an error: " + error.ToString());

                               var message = error.Message;
                               // Task failures arrive wrapped in AggregateException, possibly
                               // nested, so the loop walks InnerException until it reaches an
                               // exception that is not an aggregate. If an inner exception is null
                               // the loop ends and the last message seen is kept. For example,
                               // Aggregate(Aggregate(HttpRequestException)) reports the
                               // HttpRequestException message.
                               while (error is AggregateException)
                               {
                                   error = error.InnerException;
                                   if (error != null)
                                   {
                                       message = error.Message; // always grab the inner exception as inner exceptions for a task are "AggregateException".
                                   }
                               }

                               aErrorCallback("Login to Tidal failed with error: " + message);
                           });
        }
    }
}

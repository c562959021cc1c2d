/*
 * Describes one streaming service: its name, id and top-level CSS class, storage of the username,
 * checks on credentials, formatting of status messages and creation of an endpoint.
 */
using System;
using System.Threading;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Services
{
    public interface IStreamingService
    {
        /// <summary>
        /// Reports its result through callbacks rather than a return value, either an endpoint or
        /// an error string, and takes a token so the creation can be cancelled.
        /// </summary>
        void CreateEndpoint(ICredentialsSubscription aSubscription, CancellationToken aCancellationToken, Action<IProxyMediaEndpoint> aCallback, Action<string> aErrorCallback);
        string FormatStatusMessage(string aMessage);
        bool IsIncompleteLogin(ICredentials aCredentials);
        bool IsInvalidLogin(ICredentials aCredentials);
        string GetUsername();
        void SetUsername(string aUsername);

        string ServiceName { get; }

        string ServiceId { get; }

        string TopLevelCssClass { get; }
    }
}

using System.Collections.Generic;
using System.IO;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// One request and its reply, as the framework's handlers see them.
    /// </summary>
    public interface IHttpRequest
    {
        string Method { get; }
        Stream RequestBody { get; }
        IDictionary<string, string[]> RequestHeaders { get; }
        void Send(byte[] aBytes, string aMimeType);
        void Send(JsonValue aJson);
        void SendHtml(string aHtml);

        /// <summary>
        /// Replies 304 with the cache headers of SetCacheControlHeaders.
        /// </summary>
        void SendNotModified(uint aCacheSeconds);
        void SetCacheControlHeaders(uint aCacheSeconds);
        void SetResponseHeader(string aName, string aValue);
    }
}

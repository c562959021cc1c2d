using System.Collections.Generic;
using System.IO;

namespace CyreTro.Http
{
    /// <summary>
    /// One request as a handler sees it.
    /// </summary>
    public interface IHttpEnvironment
    {
        /// <summary>
        /// The path segments below the handler's mount point.
        /// </summary>
        IEnumerable<string> Path { get; }

        /// <summary>
        /// The request and response as OWIN keys: owin.RequestMethod, owin.RequestPathBase,
        /// owin.RequestPath, owin.RequestQueryString, owin.RequestProtocol, owin.RequestHeaders,
        /// owin.RequestBody, owin.ResponseHeaders, owin.ResponseBody, owin.CallCancelled, and
        /// cyretro.Response (the IHttpTxHandler: set its StatusCode before the first body write).
        /// </summary>
        IDictionary<string, object> Environment();
        Stream RequestBody();
        IDictionary<string, string[]> ResponseHeaders();
        Stream ResponseBody();
    }
}

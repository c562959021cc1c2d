/*
 * Presents one request as an IHttpRequest by reading the standard OWIN environment keys each time
 * a property is read. Responses go through the handler under the "cyretro.Response" key for status
 * and headers, and through the OWIN response body stream for content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using CyreTro.Http;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// An IHttpRequest over the OWIN environment of CyreTro.Http's server.
    /// </summary>
    public class HttpRequest : IHttpRequest
    {
        private readonly IDictionary<string, object> iEnvironment;

        public HttpRequest(IDictionary<string, object> aEnvironment)
        {
            iEnvironment = aEnvironment;
        }

        public string Method
        {
            // The indexer throws KeyNotFoundException if the key is absent, and the cast throws if
            // the value is not a string.
            get { return (string)iEnvironment["owin.RequestMethod"]; }
        }

        public string Query
        {
            get { return (string)iEnvironment["owin.RequestQueryString"]; }
        }

        /// <summary>
        /// The decoded segments below the handler's mount point.
        /// </summary>
        public IEnumerable<string> Path
        {
            // The path is parsed again on every read.
            get { return Lri.ParsePath((string)iEnvironment["owin.RequestPath"]); }
        }

        public Stream RequestBody
        {
            get { return (Stream)iEnvironment["owin.RequestBody"]; }
        }

        public IDictionary<string, string[]> RequestHeaders
        {
            get { return (IDictionary<string, string[]>)iEnvironment["owin.RequestHeaders"]; }
        }

        private IHttpTxHandler Response
        {
            get { return (IHttpTxHandler)iEnvironment["cyretro.Response"]; }
        }

        public void Send(byte[] aBytes, string aMimeType)
        {
            SetResponseHeader("Content-Type", aMimeType);
            // Content-Length is the byte count, not the character count: "é" encoded as UTF-8
            // gives a length of 2.
            SetResponseHeader("Content-Length", aBytes.Length.ToString());
            ((Stream)iEnvironment["owin.ResponseBody"]).Write(aBytes, 0, aBytes.Length);
        }

        public void Send(JsonValue aJson)
        {
            // The JSON is serialised to text and then encoded as UTF-8.
            Send(Encoding.UTF8.GetBytes(aJson.Serialise()), "application/json");
        }

        public void SendHtml(string aHtml)
        {
            Send(Encoding.UTF8.GetBytes(aHtml), "text/html; charset=utf-8");
        }

        public void SendNotModified(uint aCacheSeconds)
        {
            // A 304 response gets only the status and Cache-Control, with no body.
            Response.StatusCode = 304;
            SetCacheControlHeaders(aCacheSeconds);
        }

        public void SetCacheControlHeaders(uint aCacheSeconds)
        {
            // For example, 60 gives "max-age=60".
            SetResponseHeader("Cache-Control", "max-age=" + aCacheSeconds);
        }

        public void SetResponseHeader(string aName, string aValue)
        {
            // The header is replaced by a single value, not appended to any existing one.
            Response.Headers[aName] = new[] { aValue };
        }

        public void SendNotFound()
        {
            // Only the status is set, with no body.
            Response.StatusCode = 404;
        }

        public void SendInternalServerError(Exception aException)
        {
            Response.StatusCode = 500;
            // The body is the exception's ToString text, which includes its stack trace.
            Send(Encoding.UTF8.GetBytes(aException.ToString()), "text/plain");
        }
    }
}

/*
 * Exposes one request's OWIN environment dictionary through typed accessors. Each accessor looks
 * up its key on every call and casts the value, so a missing key or a value of another type
 * throws.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CyreTro.Http
{
    /// <summary>
    /// An IHttpEnvironment over an OWIN environment dictionary (see IHttpEnvironment.Environment).
    /// </summary>
    internal class HttpEnvironment : IHttpEnvironment
    {
        public HttpEnvironment(IDictionary<string, object> aEnvironment)
        {
            iEnvironment = aEnvironment;
        }

        #region IHttpEnvironment Members

        public IEnumerable<string> Path
        {
            // Splits on '/' and drops empty pieces, so "/a//b/" gives "a" and "b", and "/" gives
            // nothing.
            get { return ((string)iEnvironment["owin.RequestPath"]).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        public IDictionary<string, object> Environment()
        {
            // Returns the dictionary it was given rather than a copy, so changes made through it
            // are seen by every accessor.
            return iEnvironment;
        }

        public Stream RequestBody()
        {
            return (Stream)iEnvironment["owin.RequestBody"];
        }

        public IDictionary<string, string[]> ResponseHeaders()
        {
            return (IDictionary<string, string[]>)iEnvironment["owin.ResponseHeaders"];
        }

        public Stream ResponseBody()
        {
            return (Stream)iEnvironment["owin.ResponseBody"];
        }

        #endregion

        #region Private

        private readonly IDictionary<string, object> iEnvironment;

        #endregion
    }
}

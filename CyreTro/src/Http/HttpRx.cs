/*
 * Holds one parsed incoming request: the request-line parts, a header table and a body stream. The
 * parser fills the headers through AddHeader and then calls Open. Open sizes the body from the
 * first Content-Length value and wraps the TCP stream in an HttpRxStreamAdapter that is given this
 * object. Join and Close give a one-shot completion signal: callbacks queued before Close run when
 * Close first happens, and callbacks joined after it run at once. The session processor uses that
 * signal to decide when the next request on the connection may be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using CyreTro.Tcp;

namespace CyreTro.Http
{
    internal class HttpRx : IHttpRx, IHttpRxStream
    {
        public HttpRx(string aMethod, string aPath, string aQuery, string aProtocol, ITcpStream aStream)
        {
            iMethod = aMethod;
            iPath = aPath;
            iQuery = aQuery;
            iProtocol = aProtocol;
            iStream = aStream;

            // Header names compare case-insensitively, so "Host" and "host" share one list and
            // their values keep arrival order.
            iHeaderList = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            iLock = new object();
            iCallbacks = new List<Action>();
            iClosed = false;
        }

        public void Open()
        {
            // A missing, empty or unparseable Content-Length leaves 0, because Int32.TryParse
            // writes 0 to its out value on failure. A value such as "abc" therefore gives an empty
            // body, and only the first of several values is read.
            int contentLength = 0;
            List<string> contentLengthValues;
            if (iHeaderList.TryGetValue("Content-Length", out contentLengthValues))
            {
                if (contentLengthValues.Any())
                {
                    Int32.TryParse(contentLengthValues.First(), out contentLength);
                }
            }

            // Open must follow every AddHeader call, since the body length is fixed here when the
            // adapter is built.
            iAdapter = new HttpRxStreamAdapter(iStream, this, contentLength);
        }

        public void AddHeader(string aHeader, string aValue)
        {
            List<string> values;
            if (!iHeaderList.TryGetValue(aHeader, out values))
            {
                values = new List<string>();
                iHeaderList.Add(aHeader, values);
            }

            values.Add(aValue);
        }

        public void StreamClose()
        {
            Close();
        }

        #region IHttpRx Members

        public string Method
        {
            get
            {
                return iMethod;
            }
        }

        public string Path
        {
            get
            {
                return iPath;
            }
        }

        public string Query
        {
            get
            {
                return iQuery;
            }
        }

        public string Protocol
        {
            get
            {
                return iProtocol;
            }
        }

        public System.Collections.Generic.IDictionary<string, string[]> Headers
        {
            get
            {
                // The snapshot is built on the first read and then cached, so any header added
                // after that read does not appear in it.
                if (iHeaders == null)
                {
                    iHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
                    foreach (var kvp in iHeaderList)
                    {
                        iHeaders.Add(kvp.Key, kvp.Value.ToArray());
                    }
                }

                return iHeaders;
            }
        }

        public Stream Stream
        {
            get
            {
                // Null until Open has run.
                return iAdapter;
            }
        }

        public void Write()
        {
        }

        #endregion

        #region IHttpRxStream Members

        /// <summary>
        /// The check and the enqueue share the lock with the flag change in Close. A callback is
        /// therefore either queued before Close sets the flag or run here on the caller's thread,
        /// and it is never dropped.
        /// </summary>
        public void Join(Action aCallback)
        {
            lock (iLock)
            {
                if (iClosed)
                {
                    aCallback();
                }
                else
                {
                    iCallbacks.Add(aCallback);
                }
            }
        }

        /// <summary>
        /// Only the first call gets past the flag; later calls return at once. The queued callbacks
        /// then run once, outside the lock, on the thread that closed the request.
        /// </summary>
        public void Close()
        {
            lock (iLock)
            {
                if (iClosed)
                {
                    return;
                }

                iClosed = true;
            }

            foreach (var callback in iCallbacks)
            {
                callback();
            }
        }

        #endregion

        #region Private

        private readonly string iMethod;
        private readonly string iPath;
        private readonly string iQuery;
        private readonly string iProtocol;
        private readonly ITcpStream iStream;
        private readonly Dictionary<string, List<string>> iHeaderList;
        private readonly object iLock;
        private readonly List<Action> iCallbacks;
        private bool iClosed;
        private Dictionary<string, string[]> iHeaders;
        private Stream iAdapter;

        #endregion
    }
}

/*
 * Reads one request's header lines asynchronously from the TCP stream and turns them into an
 * HttpRx, which it hands to the callback given to Read. A null callback argument means end of
 * stream or a request line that is not three space-separated parts. One parser is reused for every
 * request on a connection, and each Read replaces the stored callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyreTro.Tcp;

namespace CyreTro.Http
{
    internal class HttpRxParser
    {
        public HttpRxParser(ITcpStream aStream)
        {
            iStream = aStream;
        }

        public void Read(Action<IHttpRx> aCallback)
        {
            iCallback = aCallback;
            iStream.ReadHeaders(Headers);
        }

        private void Headers(IEnumerable<string> aHeaders)
        {
            if (aHeaders == null)
            {
                iCallback((IHttpRx)null);
                return;
            }

            string requestLine = aHeaders.First();
            var requestLineParts = requestLine.Split(' ');
            // For example, "GET /a%20b?x=1 HTTP/1.1" gives method "GET", path "/a b", query "x=1"
            // and protocol "HTTP/1.1". A doubled space yields an empty part and four pieces, so
            // the line is rejected.
            if (requestLineParts.Length != 3)
            {
                iCallback((IHttpRx)null);
                return;
            }

            string method = requestLineParts[0];
            string protocol = requestLineParts[2];

            // Only the path is percent-decoded; the query is kept raw after the first '?'.
            var requestTargetParts = requestLineParts[1].Split(new[] { '?' }, 2);
            string path;
            string query;
            if (requestTargetParts.Length == 2)
            {
                path = Uri.UnescapeDataString(requestTargetParts[0]);
                query = requestTargetParts[1];
            }
            else
            {
                path = Uri.UnescapeDataString(requestLineParts[1]);
                query = String.Empty;
            }

            iRequest = new HttpRx(method, path, query, protocol, iStream);

            foreach (var kvp in aHeaders.Skip(1))
            {
                // The line is split at its first colon only, so "Host: h:80" gives the value
                // "h:80". The name is kept untrimmed, the value is trimmed, and lines without a
                // colon are skipped.
                var headerParts = kvp.Split(new[] { ':' }, 2);
                if (headerParts.Length == 2)
                {
                    iRequest.AddHeader(headerParts[0], headerParts[1].Trim());
                }
            }

            // Open runs after every header is added, so the Content-Length it reads is complete.
            iRequest.Open();

            iCallback(iRequest);
        }

        #region Private

        private readonly ITcpStream iStream;
        private Action<IHttpRx> iCallback;
        private HttpRx iRequest;

        #endregion
    }
}

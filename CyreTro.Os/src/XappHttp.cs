/*
 * Serves the xapp web protocol. Each HTTP request is routed on its first path segment to one of
 * five handlers, for resources, tab creation, tab destruction, sending and polling, and each
 * handler calls into the IXappEngine. HandleRequest builds a request and an Lri from the remaining
 * segments and the query, then runs the handler on a task. A false result becomes 404 and an
 * exception becomes 500. A lock-guarded closed flag stops new work once Close runs, and Dispose
 * expects Close to have come first.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using CyreTro.Http;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    public class XappHttp : IDisposable
    {
        private readonly IXappEngine iEngine;
        /// <summary>
        /// Keyed by the first path segment. The constructor fills it and it is only read
        /// afterwards, so lookups take no lock.
        /// </summary>
        private readonly Dictionary<string, Func<IHttpRequest, ILri, bool>> iHttpHandlers;
        private object iLock;
        private bool iClosed;
        /// <summary>
        /// Seconds passed to both the cache-control headers and the 304 responses.
        /// </summary>
        private readonly uint iCacheTimeout;

        public XappHttp(IXappEngine aEngine, uint aCacheTimeout)
        {
            iEngine = aEngine;
            iCacheTimeout = aCacheTimeout;
            iHttpHandlers = new Dictionary<string, Func<IHttpRequest, ILri, bool>>();
            iHttpHandlers.Add("res", HandleRequestResource);
            iHttpHandlers.Add("send", HandleRequestSend);
            iHttpHandlers.Add("poll", HandleRequestPoll);
            iHttpHandlers.Add("create", HandleRequestCreate);
            iHttpHandlers.Add("destroy", HandleRequestDestroy);
            iLock = new object();
            iClosed = false;
        }

        public void Close()
        {
            lock (iLock)
            {
                iClosed = true;
            }
        }

        /// <summary>
        /// Returns a no-op task when closed, and null when the path is empty or its first segment
        /// names no handler. For example, the path poll/7 picks HandleRequestPoll with an Lri
        /// holding 7.
        /// </summary>
        public Task HandleRequest(IHttpEnvironment aEnvironment)
        {
            lock (iLock)
            {
                if(iClosed)
                {
                    return Task.Factory.StartNew(() => {});
                }
            }


            if(aEnvironment.Path.Any())
            {
                Func<IHttpRequest, ILri, bool> handler;
                var name = aEnvironment.Path.First();
                if (iHttpHandlers.TryGetValue(name, out handler))
                {
                    var request = new HttpRequest(aEnvironment.Environment());
                    var query = CyreTro.Os.App.Lri.ParseQuery(request.Query);
                    var lri = new Lri(aEnvironment.Path.Skip(1), query);

                    // The closed flag is checked again inside the task because Close may run
                    // between dispatch and execution. When closed, the task returns without
                    // sending anything.
                    return Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            lock (iLock)
                            {
                                if (iClosed)
                                {
                                    return;
                                }
                            }

                            // A handler returns false for a wrong method, a bad tab id or no
                            // result, and each of these becomes 404. OperationCanceledException is
                            // swallowed, and any other exception becomes 500.
                            if (handler(request, lri) == false)
                            {
                                request.SendNotFound();
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (Exception e)
                        {
                            request.SendInternalServerError(e);
                        }
                    });
                }
            }
            return null;
        }

        private bool HandleRequestResource(IHttpRequest aRequest, ILri aLri)
        {
            if (aRequest.Method != "GET")
            {
                return false;
            }

            var resource = iEngine.HandleRequestResource(aLri);

            if (resource != null)
            {
                string[] header = null;
                aRequest.RequestHeaders.TryGetValue("If-Modified-Since", out header);
                // If the header is missing or fails RFC 1123 ("r") parsing, this value stays at
                // MinValue. A header that is present but unparseable therefore compares against
                // MinValue.
                var lastKnownTime = DateTime.MinValue;
                if (header != null)
                {
                    DateTime.TryParseExact(header.First().Trim(), "r", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out lastKnownTime);
                }

                string[] rangeHeader = null;
                aRequest.RequestHeaders.TryGetValue("Range", out rangeHeader);

                // The resource time is cut to whole seconds because the header carries none. For
                // example, 10.7 s past a minute becomes 10 s, matches a header of 10 s and gets a
                // 304. Any Range header forces the full response.
                if (header != null
                    && rangeHeader == null
                    && new DateTime(resource.LastModifiedTime.ToUniversalTime().Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond).CompareTo(lastKnownTime) <= 0)
                {
                    Console.WriteLine("RequestResource: " + aLri.FullPathAndQuery() + " SENT 304");
                    aRequest.SendNotModified(iCacheTimeout);
                    return true;
                }

                aRequest.SetCacheControlHeaders(iCacheTimeout);
                aRequest.SetResponseHeader("Last-Modified", resource.LastModifiedTime.ToUniversalTime().ToString("r"));
                Console.WriteLine("RequestResource: " + aLri.FullPathAndQuery() + " SENT 200");
                aRequest.Send(resource.Bytes, resource.MimeType);
                return true;
            }
            return false;
        }

        private bool HandleRequestCreate(IHttpRequest aRequest, ILri aLri)
        {
            if (aRequest.Method != "GET")
            {
                return false;
            }
#pragma warning disable 612,618
            // Warnings 612 and 618 (obsolete member use) are suppressed around this block. The
            // first remaining segment is passed as the subscriber, and the engine's tab id is
            // returned as JSON {"id": tab}.
            if (aLri.Any())
            {
                var subscriber = aLri.First();
                var tab = iEngine.HandleRequestCreate(aLri, subscriber);

                var response = new JsonObject
                {
                    { "id", tab }
                };
                aRequest.Send(response);
                return true;
            }
#pragma warning restore 612,618
            return false;
        }

        private bool HandleRequestDestroy(IHttpRequest aRequest, ILri aLri)
        {
            if (aRequest.Method != "POST")
            {
                return false;
            }

            uint tab;
            // A missing or non-numeric tab id returns false, which HandleRequest turns into 404.
            if (aLri.Any()
                && uint.TryParse(aLri.First(), out tab))
            {
                iEngine.HandleRequestDestroy(tab);
                return true;
            }
            return false;
        }

        private bool HandleRequestSend(IHttpRequest aRequest, ILri aLri)
        {
            if (aRequest.Method != "POST")
            {
                return false;
            }

            uint tab;
            if (aLri.Any()
                && uint.TryParse(aLri.First(), out tab))
            {
                // The whole body is read and trimmed before the engine sees it. The engine's
                // success flag decides between a handled request and 404.
                using (var reader = new StreamReader(aRequest.RequestBody))
                {
                    var data = reader.ReadToEnd().Trim();
                    var success = iEngine.HandleRequestSend(tab, data);
                    return success;
                }
            }
            return false;
        }

        private bool HandleRequestPoll(IHttpRequest aRequest, ILri aLri)
        {
            if (aRequest.Method != "GET")
            {
                return false;
            }

            uint tab;
            if (aLri.Any()
                && uint.TryParse(aLri.First(), out tab))
            {
                var response = iEngine.HandleRequestPoll(tab);
                // A null poll result from the engine is answered with 404.
                if (response != null)
                {
                    aRequest.Send(response);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only asserts that Close ran first; nothing is released.
        /// </summary>
        public void Dispose()
        {
            lock (iLock)
            {
                Do.Assert(iClosed);
            }
        }
    }
}

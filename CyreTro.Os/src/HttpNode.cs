/*
 * Puts one app on the media server: the constructor adds the node under its segment and Dispose
 * removes it. A request is passed to the handler named by its first remaining path element. URIs
 * are built by putting the node's segment, and then the server's, in front of a path. The handler
 * table is locked on every access, so handlers can be added or removed while requests arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// One app's node on the media HTTP server: /media/&lt;segment&gt;/&lt;handler&gt;/...
    /// </summary>
    public class HttpNode : IHttpNode, IDisposable
    {
        private readonly MediaHttpServer iServer;
        private readonly string iSegment;
        private readonly Dictionary<string, Func<IHttpRequest, ILri, Task>> iHandlers;

        public HttpNode(MediaHttpServer aServer, string aSegment)
        {
            iServer = aServer;
            iSegment = aSegment;
            iHandlers = new Dictionary<string, Func<IHttpRequest, ILri, Task>>();
            // The server adds the node with Dictionary.Add, so constructing a second node with a
            // segment already in use throws ArgumentException.
            iServer.Add(aSegment, this);
        }

        public string GetUri(IEnumerable<string> aPath)
        {
            return iServer.GetUri(new[] { iSegment }.Concat(aPath));
        }

        public Task HandleRequest(IHttpRequest aRequest, ILri aLri)
        {
            Func<IHttpRequest, ILri, Task> handler = null;
            lock (iHandlers)
            {
                if (aLri.Any())
                {
                    // Only the lookup holds the lock. The handler runs outside it, so a slow
                    // handler does not block Add or Remove.
                    iHandlers.TryGetValue(aLri.First(), out handler);
                }
            }
            // A null task is returned when the path is empty or no handler has that name, which
            // leaves the request to the caller.
            return handler == null ? null : handler(aRequest, aLri.Pop());
        }

        public Func<IEnumerable<string>, string> Add(string aSegment, Func<IHttpRequest, ILri, Task> aHandler)
        {
            lock (iHandlers)
            {
                // Dictionary.Add throws ArgumentException if aSegment is already taken.
                iHandlers.Add(aSegment, aHandler);
            }
            // The returned function builds URIs for this handler. For node "app" and handler
            // "img", path ["1"] becomes media/app/img/1 before the framework's URI builder adds
            // its own part.
            return aPath => GetUri(new[] { aSegment }.Concat(aPath));
        }

        public void Remove(string aSegment)
        {
            lock (iHandlers)
            {
                iHandlers.Remove(aSegment);
            }
        }

        public void Dispose()
        {
            // Handlers stay in the table. Only the server's route to this node is removed.
            iServer.Remove(iSegment);
        }
    }
}

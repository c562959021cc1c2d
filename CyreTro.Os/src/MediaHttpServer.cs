/*
 * Keeps the apps' nodes keyed by segment. Once Start adds it to the router under "media", each
 * request is wrapped as an HttpRequest, turned into an Lri from its path and query, and given to
 * the node named by its first segment. GetUri puts "media" in front of a path and hands it to the
 * framework's URI builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CyreTro.Http;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Serves the apps' nodes under /media on the framework's HTTP server, once started.
    /// </summary>
    public class MediaHttpServer
    {
        private const string kSegment = "media";

        private readonly HttpRouter iRouter;
        private readonly Func<IEnumerable<string>, string> iUriHandler;
        private readonly Dictionary<string, HttpNode> iNodes;

        public MediaHttpServer(HttpRouter aRouter, Func<IEnumerable<string>, string> aUriHandler)
        {
            iRouter = aRouter;
            iUriHandler = aUriHandler;
            iNodes = new Dictionary<string, HttpNode>();
        }

        public void Start()
        {
            // Nodes can be added before Start, but no request reaches them until this route
            // exists.
            iRouter.Add(kSegment, HandleRequest);
        }

        internal string GetUri(IEnumerable<string> aPath)
        {
            // A node "app" asking for ["img", "1"] reaches the URI builder as ["media", "app",
            // "img", "1"].
            return iUriHandler(new[] { kSegment }.Concat(aPath));
        }

        internal void Add(string aSegment, HttpNode aNode)
        {
            lock (iNodes)
            {
                // Dictionary.Add throws ArgumentException for a segment already in use.
                iNodes.Add(aSegment, aNode);
            }
        }

        internal void Remove(string aSegment)
        {
            lock (iNodes)
            {
                iNodes.Remove(aSegment);
            }
        }

        private Task HandleRequest(IHttpEnvironment aEnvironment)
        {
            var request = new HttpRequest(aEnvironment.Environment());
            // The path is already relative to the "media" mount, so its first element names the
            // node.
            var lri = new Lri(request.Path, Lri.ParseQuery(request.Query));
            HttpNode node = null;
            lock (iNodes)
            {
                if (lri.Any())
                {
                    iNodes.TryGetValue(lri.First(), out node);
                }
            }
            // A null task is returned when there is no segment or no such node, and the node's own
            // call runs outside the lock.
            return node == null ? null : node.HandleRequest(request, lri.Pop());
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyreTro.Http
{
    /// <summary>
    /// Passes a request to its handlers in the order they were added, until one takes it. A
    /// handler takes a request by returning a Task, and declines it by returning null.
    /// </summary>
    public class HttpRouter
    {
        public HttpRouter()
        {
            iHandlers = new List<KeyValuePair<string, Func<IHttpEnvironment, Task>>>();
        }

        /// <summary>
        /// Mounts aHandler under the first path segment aSegment, which its Path then leaves out.
        /// With a null aSegment the handler sees every request with its whole path.
        /// </summary>
        public void Add(string aSegment, Func<IHttpEnvironment, Task> aHandler)
        {
            lock (iHandlers)
            {
                iHandlers.Add(new KeyValuePair<string, Func<IHttpEnvironment, Task>>(aSegment, aHandler));
            }
        }

        /// <summary>
        /// Returns the Task of the handler that took the request, or null when none did.
        /// </summary>
        public Task HandleRequest(IHttpEnvironment aEnvironment)
        {
            List<KeyValuePair<string, Func<IHttpEnvironment, Task>>> handlers;
            lock (iHandlers)
            {
                handlers = iHandlers.ToList();
            }

            foreach (var handler in handlers)
            {
                Task task = null;
                if (handler.Key == null)
                {
                    task = handler.Value(aEnvironment);
                }
                else if (aEnvironment.Path.FirstOrDefault() == handler.Key)
                {
                    task = handler.Value(Mount(aEnvironment, handler.Key));
                }

                if (task != null)
                {
                    return task;
                }
            }

            return null;
        }

        private IHttpEnvironment Mount(IHttpEnvironment aEnvironment, string aSegment)
        {
            var environment = new Dictionary<string, object>(aEnvironment.Environment());
            environment["owin.RequestPathBase"] = environment["owin.RequestPathBase"] + "/" + aSegment;
            environment["owin.RequestPath"] = "/" + String.Join("/", aEnvironment.Path.Skip(1));
            return new HttpEnvironment(environment);
        }

        #region Private

        private readonly List<KeyValuePair<string, Func<IHttpEnvironment, Task>>> iHandlers;

        #endregion
    }
}

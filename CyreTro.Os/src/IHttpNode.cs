using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A place in the URL space where an app mounts its own request handlers.
    /// </summary>
    public interface IHttpNode
    {
        string GetUri(IEnumerable<string> aPath);

        /// <summary>
        /// Passes the request to the handler added under aLri's first segment; null when none.
        /// </summary>
        Task HandleRequest(IHttpRequest aRequest, ILri aLri);

        /// <summary>
        /// Returns what makes the URI of a path below aSegment.
        /// </summary>
        Func<IEnumerable<string>, string> Add(string aSegment, Func<IHttpRequest, ILri, Task> aHandler);
        void Remove(string aSegment);
    }
}

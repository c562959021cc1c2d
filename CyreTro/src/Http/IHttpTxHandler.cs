using System;
using System.Collections.Generic;
using System.IO;

namespace CyreTro.Http
{
    /// <summary>
    /// A response. Status and headers go out with the first body write, or on Close.
    /// </summary>
    public interface IHttpTxHandler
    {
        int StatusCode { get; set; }
        string ReasonPhrase { get; set; }
        string Protocol { get; set; }
        IDictionary<string, string[]> Headers { get; }
        Stream Stream { get; }

        /// <summary>
        /// aCallback runs once the response has been closed and all of it sent.
        /// </summary>
        void Join(Action aCallback);
        void Close();
    }
}

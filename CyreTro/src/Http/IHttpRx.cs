using System.Collections.Generic;
using System.IO;

namespace CyreTro.Http
{
    /// <summary>
    /// A parsed request: its request line, its headers and a stream over its body.
    /// </summary>
    internal interface IHttpRx : IHttpRxStream
    {
        string Method { get; }
        string Path { get; }
        string Query { get; }
        string Protocol { get; }
        IDictionary<string, string[]> Headers { get; }
        Stream Stream { get; }
        void Write();
    }
}

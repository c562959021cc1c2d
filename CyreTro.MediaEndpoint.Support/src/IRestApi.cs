/*
 * Asynchronous executor for RestSharp requests, with typed and untyped calls that take a
 * cancellation token, plus a logging switch and a log writer.
 */
using System.Threading;
using System.Threading.Tasks;
using RestSharp;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IRestApi
    {
        Task<IRestResponse<T>> Execute<T>(IRestRequest request, CancellationToken aCancellationToken);
        Task<IRestResponse> Execute(IRestRequest request, CancellationToken aCancellationToken);
        void Log(string aMessage);
        bool LoggingEnabled { get; set; }
    }
}

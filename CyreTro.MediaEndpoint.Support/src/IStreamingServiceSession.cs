/*
 * Session with a streaming service that reports whether it is authenticated and runs RestSharp
 * requests, typed or untyped, as tasks with a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using RestSharp;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IStreamingServiceSession
    {
        bool IsAuthenticated { get; }

        Task<IRestResponse<T>> Execute<T>(IRestRequest aRequest, CancellationToken aCancellationToken);
        Task<IRestResponse> Execute(IRestRequest aRequest, CancellationToken aCancellationToken);
    }
}

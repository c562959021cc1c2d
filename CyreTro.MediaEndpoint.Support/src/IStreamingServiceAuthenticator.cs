/*
 * Logs in to a streaming service asynchronously, yielding credentials of type T, and logs out
 * given credentials; both calls take a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IStreamingServiceAuthenticator<T> where T : IStreamingServiceCredentials
    {
        Task<T> Login(CancellationToken aCancellationToken);
        Task Logout(IStreamingServiceCredentials aCredentials, CancellationToken aCancellationToken);
    }
}

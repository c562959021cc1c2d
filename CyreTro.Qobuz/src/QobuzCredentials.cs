/*
 * Flag and token that QobuzSession reads to decide whether each request also carries
 * user_auth_token.
 */
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz
{
    public class QobuzCredentials : IStreamingServiceCredentials
    {
        public QobuzCredentials()
        {
        }

        public bool IsAuthenticated { get; set; }
        public string UserAuthToken { get; set; }
    }
}

/*
 * Credentials read by TidalSession for every request: an authenticated flag, plus session id, user
 * id and country code.
 */
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    public class TidalCredentials : IStreamingServiceCredentials
    {
        public TidalCredentials()
        {
        }

        public bool IsAuthenticated { get; set; }

        public string SessionId { get; set; }

        public string UserId { get; set; }

        public string CountryCode { get; set; }
    }
}

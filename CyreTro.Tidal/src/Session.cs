/*
 * Holds a session id, a user id and a country code as plain settable values.
 */
namespace CyreTro.Tidal
{
    public class Session
    {
        public Session()
        {
        }

        public string SessionId { get; set; }

        public string UserId { get; set; }

        public string CountryCode { get; set; }
    }
}

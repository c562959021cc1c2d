/*
 * Plain settable holder for a login outcome: whether it authenticated, the credential data used,
 * and the string the login returned.
 */
namespace CyreTro.MediaEndpoint.Support
{
    public class CredentialsLoginResult : IStreamingServiceCredentials
    {
        public CredentialsLoginResult()
        {
        }

        public bool IsAuthenticated { get; set; }
        public string Data { get; set; }
        public string LoginResult { get; set; }
    }
}

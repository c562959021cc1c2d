/*
 * Credentials that expose whether they are currently authenticated.
 */
namespace CyreTro.MediaEndpoint.Support
{
    public interface IStreamingServiceCredentials
    {
        bool IsAuthenticated { get; }
    }
}

/*
 * Media endpoint session error kinds; Generic, listed first, has the value zero.
 */
namespace CyreTro.Os.App
{
    public enum MediaEndpointSessionError
    {
        Generic,
        eServiceUnavailable,
        eTimeout
    }
}

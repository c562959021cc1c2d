/*
 * A build's release quality, passed on when the auto-update helper is created.
 */
namespace CyreTro.Runner.Framework
{
    public enum EReleaseQuality
    {
        EDeveloper,
        ENightly,
        EDevelopment,
        EBeta,
        ERelease
    }
}

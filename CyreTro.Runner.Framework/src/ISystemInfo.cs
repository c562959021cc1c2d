/*
 * Reports which platform the app runs on, which the runner uses to pick update releases.
 */
namespace CyreTro.Runner.Framework
{
    public interface ISystemInfo
    {
        EPlatformId Platform { get; }
    }
}

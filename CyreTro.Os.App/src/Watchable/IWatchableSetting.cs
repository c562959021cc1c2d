/*
 * Marks a single watchable value as a setting, adding nothing to IWatchable.
 */
namespace CyreTro.Os.App
{
    public interface IWatchableSetting<T> : IWatchable<T>
    {
    }
}

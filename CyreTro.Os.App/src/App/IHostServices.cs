/*
 * Declares a host services interface with no members of its own.
 */
namespace CyreTro.Os.App
{
    public interface IHostServices
    {
    }
}

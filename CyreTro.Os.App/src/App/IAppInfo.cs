/*
 * Declares an app information interface with no members of its own.
 */
namespace CyreTro.Os.App
{
    public interface IAppInfo
    {
    }
}

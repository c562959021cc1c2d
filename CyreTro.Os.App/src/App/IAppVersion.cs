/*
 * Read-only three-part version number: major, minor and build, each unsigned.
 */
namespace CyreTro.Os.App
{
    public interface IAppVersion
    {
        uint Major { get; }
        uint Minor { get; }
        uint Build { get; }
    }
}

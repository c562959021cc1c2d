/*
 * Platforms a runner reports; only Windows and macOS choose their own update releases.
 */
namespace CyreTro.Runner.Framework
{
    public enum EPlatformId
    {
        EWindows,
        EMacOs,
        ELinux,
        Java
    }
}

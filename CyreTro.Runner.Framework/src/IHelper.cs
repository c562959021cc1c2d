namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// What the runner knows about the app and the machine it runs on.
    /// </summary>
    public interface IHelper
    {
        ohLog.ILog Log { get; }
        IPlatformPaths PlatformPaths { get; }
        string Product { get; }
        string Version { get; }
        ISystemInfo SystemInfo { get; }
    }
}

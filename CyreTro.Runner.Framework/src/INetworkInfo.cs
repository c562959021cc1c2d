namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// The machine's network as the platform sees it; each change is written to Log.
    /// </summary>
    public interface INetworkInfo
    {
        ohLog.ILog Log { set; }
    }
}

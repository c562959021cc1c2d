namespace Peldevio.KazooLib
{
    /// <summary>
    /// The runner's user log, reachable without an import from every file of this library.
    /// </summary>
    internal static class UserLog
    {
        public static ohLog.ILog Instance
        {
            get { return CyreTro.Runner.Framework.UserLog.Instance; }
        }
    }
}

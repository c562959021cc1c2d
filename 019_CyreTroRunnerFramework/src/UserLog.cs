namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// The log the app writes its user-facing events to; it goes to the console.
    /// </summary>
    public static class UserLog
    {
        private static readonly ohLog.ILog iInstance = new ohLog.Log(new ohLog.LogConsoleAppender());

        public static ohLog.ILog Instance
        {
            get { return iInstance; }
        }
    }
}

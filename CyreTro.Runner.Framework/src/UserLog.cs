using System.Collections.Generic;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// The log the app writes its user-facing events to; it goes to the console, and its last lines are
    /// kept for a report.
    /// </summary>
    public static class UserLog
    {
        private const int kRecentLines = 500;
        private static readonly Queue<string> iRecent = new Queue<string>();
        private static readonly ohLog.ILog iInstance = new ohLog.Log(new RecentAppender());

        public static ohLog.ILog Instance
        {
            get { return iInstance; }
        }

        /// <summary>
        /// The lines written last, oldest first, one a line.
        /// </summary>
        public static string Recent
        {
            get { lock (iRecent) { return string.Concat(iRecent); } }
        }

        private class RecentAppender : ohLog.ILogAppender
        {
            private readonly ohLog.LogConsoleAppender iConsole = new ohLog.LogConsoleAppender();

            public void Write(ohLog.ILogRecord aRecord)
            {
                iConsole.Write(aRecord);
                lock (iRecent)
                {
                    iRecent.Enqueue(string.Format("{0:HH:mm:ss.fff} {1}\n", aRecord.Time, aRecord.Message));
                    if (iRecent.Count > kRecentLines)
                    {
                        iRecent.Dequeue();
                    }
                }
            }
        }
    }
}

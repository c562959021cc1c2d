using System;

namespace ohLog
{
    /// <summary>
    /// Writes each record as one line on the console's error stream, so standard output stays free.
    /// </summary>
    public class LogConsoleAppender : ILogAppender
    {
        public LogConsoleAppender()
        {
        }

        public void Write(ILogRecord aRecord)
        {
            Console.Error.WriteLine("{0:HH:mm:ss.fff} {1}", aRecord.Time, aRecord.Message);
        }
    }
}

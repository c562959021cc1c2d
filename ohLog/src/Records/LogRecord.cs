/*
 * Keeps a time and a message together; the constructor sets both once into readonly fields, and
 * the Time and Message properties only ever read them back.
 */
using System;

namespace ohLog.Records
{
    public class LogRecord : ILogRecord
    {
        public LogRecord(DateTime aTime, string aMessage)
        {
            iTime = aTime;
            iMessage = aMessage;
        }

        public DateTime Time
        {
            get { return iTime; }
        }

        public string Message
        {
            get { return iMessage; }
        }

        private readonly DateTime iTime;
        private readonly string iMessage;
    }
}

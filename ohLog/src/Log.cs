using System;

using ohLog.Records;

namespace ohLog
{
    /// <summary>
    /// Turns each message into a record stamped with the current time and hands it to the appender.
    /// </summary>
    public class Log : ILog
    {
        public Log(ILogAppender aAppender)
        {
            iAppender = aAppender;
        }

        #region ILog Members

        public void Write(string aMessage)
        {
            iAppender.Write(new LogRecord(DateTime.Now, aMessage));
        }

        public void Write(string aFormat, params object[] aArgs)
        {
            Write(String.Format(aFormat, aArgs));
        }

        #endregion

        #region Private

        private readonly ILogAppender iAppender;

        #endregion
    }
}

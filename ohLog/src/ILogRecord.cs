using System;

namespace ohLog
{
    /// <summary>
    /// One entry of the log: its message and the time it was written.
    /// </summary>
    public interface ILogRecord
    {
        DateTime Time { get; }
        string Message { get; }
    }
}

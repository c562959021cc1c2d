/*
 * Extends a log record so it also exposes an exception, read-only.
 */
using System;

namespace ohLog
{
    public interface ILogRecordException : ILogRecord
    {
        Exception Exception { get; }
    }
}

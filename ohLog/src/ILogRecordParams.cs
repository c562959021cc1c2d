/*
 * Extends a log record with named parameters: string keys mapped to untyped values.
 */
using System.Collections.Generic;

namespace ohLog
{
    public interface ILogRecordParams : ILogRecord
    {
        IDictionary<string, object> Params { get; }
    }
}

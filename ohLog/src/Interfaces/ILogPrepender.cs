/*
 * Declares four Write overloads that each take a message or format string plus a sequence of log
 * properties. The variants add format arguments, a parameter dictionary or an exception.
 */
using System;
using ohLog.Records;
using System.Collections.Generic;

namespace ohLog.Interfaces
{
    public interface ILogPrepender
    {
        void Write(string aMessage,
            IEnumerable<LogProperty> aProperties);

        /// <summary>
        /// aArgs is a params array and must be last, so callers pass format arguments after the
        /// property sequence.
        /// </summary>
        void Write(string aFormat,
            IEnumerable<LogProperty> aProperties,
            params object[] aArgs);

        void Write(string aMessage,
            IDictionary<string, object> aParams,
            IEnumerable<LogProperty> aProperties);

        void Write(string aMessage,
            Exception aException,
            IEnumerable<LogProperty> aProperties);
    }
}

using System;
using System.Collections.Generic;
using System.Threading;

namespace CyreTro.Tcp
{
    /// <summary>
    /// One accepted connection. Reads complete through callbacks; a null result means the end of
    /// the stream. Bytes a receiver did not take are kept for the next read.
    /// </summary>
    internal interface ITcpStream
    {
        void ReadHeaders(Action<IEnumerable<string>> aCallback);
        void Read(Receiver aReceiver);
        void Write(byte[] aData);
        void Write(byte[] aBuffer, int aOffset, int aCount);
        void Write(IEnumerable<byte[]> aSegments);
        void Flush();

        /// <summary>
        /// Cancelled when the connection closes.
        /// </summary>
        CancellationToken CancellationToken { get; }
    }
}

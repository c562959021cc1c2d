/*
 * A read-only request body stream that never yields more than the declared content length. Each
 * Read asks the connection for at most the bytes still owed, blocks until the receiver's callback
 * has copied them into the caller's buffer, then lowers the count. Dispose does its work once: it
 * drains any unread part of the body, then calls StreamClose on the HttpRx.
 */
using System;
using System.IO;
using System.Threading;

using CyreTro.Tcp;

namespace CyreTro.Http
{
    /// <summary>
    /// Reads a request body of a known length from the connection. Closing it skips what is left
    /// of the body and then ends the request, so the next one can be read.
    /// </summary>
    internal class HttpRxStreamAdapter : Stream
    {
        public HttpRxStreamAdapter(ITcpStream aStream, HttpRx aRx, int aContentLength)
        {
            iStream = aStream;
            iRx = aRx;
            iRemaining = aContentLength;
        }

        public override int Read(byte[] aBuffer, int aOffset, int aCount)
        {
            // Example: with 100 bytes owed and aCount 4096, Read asks for 100. Once nothing is
            // owed, Read returns 0 without touching the connection.
            int bytes = Math.Min(aCount, iRemaining);
            if (bytes <= 0)
            {
                return 0;
            }

            int total = 0;
            var done = new ManualResetEvent(false);

            iStream.Read(new ReceiverAtMost((aSegments, aTotal) =>
            {
                // Segments are null when the connection ended; total then stays 0.
                if (aSegments != null)
                {
                    int offset = aOffset;
                    foreach (var segment in aSegments)
                    {
                        // The segments are laid end to end in aBuffer, starting at aOffset.
                        Array.Copy(segment, 0, aBuffer, offset, segment.Length);
                        offset += segment.Length;
                    }

                    total = aTotal;
                }

                done.Set();
            }, bytes));

            // Waits until the callback, which runs on another thread, has set total and signalled,
            // or until the connection's token is cancelled.
            done.Wait(iStream.CancellationToken);
            done.Dispose();

            // A read of 0 means the connection ended, so nothing more is owed and later reads
            // return 0 at once.
            iRemaining = total == 0 ? 0 : iRemaining - total;
            return total;
        }

        protected override void Dispose(bool aDisposing)
        {
            // Interlocked.Exchange lets only the first Dispose drain and close, however often
            // Dispose is called.
            if (Interlocked.Exchange(ref iClosed, 1) == 0)
            {
                int remaining = iRemaining;
                // iRemaining is cleared first so that a Read after closing returns 0.
                iRemaining = 0;

                if (remaining > 0)
                {
                    // The rest of the body is read and thrown away so the next request starts at
                    // the right byte. StreamClose is called only once that read completes.
                    iStream.Read(new ReceiverExact((aSegments, aTotal) => iRx.StreamClose(), remaining));
                }
                else
                {
                    iRx.StreamClose();
                }
            }

            base.Dispose(aDisposing);
        }

        #region Stream Members

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
        }

        public override long Seek(long aOffset, SeekOrigin aOrigin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long aValue)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] aBuffer, int aOffset, int aCount)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Private

        private readonly ITcpStream iStream;
        private readonly HttpRx iRx;
        private int iRemaining;
        private int iClosed;

        #endregion
    }
}

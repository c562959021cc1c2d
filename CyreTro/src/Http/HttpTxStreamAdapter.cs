/*
 * Presents a response body as a write-only Stream. Write and Flush pass straight to the
 * IHttpTxStream, and Dispose, which Close also reaches, calls StreamClose before the base dispose.
 * Reading, seeking, Length and Position all throw NotSupportedException.
 */
using System;
using System.IO;

namespace CyreTro.Http
{
    /// <summary>
    /// The body stream of a response; closing it closes the response.
    /// </summary>
    internal class HttpTxStreamAdapter : Stream
    {
        public HttpTxStreamAdapter(IHttpTxStream aTx)
        {
            iTx = aTx;
        }

        public override void Write(byte[] aBuffer, int aOffset, int aCount)
        {
            // Bytes go out through iTx at once; nothing is buffered in this class.
            iTx.StreamWrite(aBuffer, aOffset, aCount);
        }

        public override void Flush()
        {
            // Flush only forwards to StreamFlush; what that does with pending data is up to the
            // IHttpTxStream.
            iTx.StreamFlush();
        }

        protected override void Dispose(bool aDisposing)
        {
            iTx.StreamClose();
            base.Dispose(aDisposing);
        }

        #region Stream Members

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            // Only writing is supported, which matches the throwing read and seek members below.
            get { return true; }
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

        public override int Read(byte[] aBuffer, int aOffset, int aCount)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long aOffset, SeekOrigin aOrigin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long aValue)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Private

        private readonly IHttpTxStream iTx;

        #endregion
    }
}

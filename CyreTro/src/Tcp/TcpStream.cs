/*
 * Wraps an accepted socket and reads from it one Receiver at a time. Each Read first offers any
 * leftover bytes from the previous read, then reads 8192-byte chunks asynchronously until the
 * receiver reports itself full. Whatever the receiver did not use is kept in iExcess for the next
 * Read. Callbacks run on pool threads, and a callback that throws closes the connection. Close
 * does its work once: it cancels pending reads, closes the socket and tells the owner through the
 * aClosed delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Tcp
{
    /// <summary>
    /// An accepted socket. Each read fills one Receiver; its callback runs on a pool thread.
    /// </summary>
    internal class TcpStream : ITcpStream
    {
        private const int kBufferBytes = 8192;

        public TcpStream(Socket aSocket, Action<TcpStream> aClosed)
        {
            // Passing true makes the NetworkStream own the socket, so closing the stream also
            // closes the socket.
            iStream = new NetworkStream(aSocket, true);
            iClosed = aClosed;
            iCancellation = new CancellationTokenSource();
            iLock = new object();
        }

        public void Close()
        {
            lock (iLock)
            {
                // The cancellation flag doubles as the closed flag. The lock ensures only the
                // first caller goes on to close the stream and call iClosed.
                if (iCancellation.IsCancellationRequested)
                {
                    return;
                }

                iCancellation.Cancel();
            }

            iStream.Close();
            iClosed(this);
        }

        private void Receive(Receiver aReceiver)
        {
            var buffer = new byte[kBufferBytes];

            Task<int> read;
            try
            {
                read = iStream.ReadAsync(buffer, 0, buffer.Length, iCancellation.Token);
            }
            catch (Exception e)
            {
                // A ReadAsync that throws at once, for example on a closed stream, is turned into
                // a faulted task. Received then handles it like any failed read.
                read = Task.FromException<int>(e);
            }

            read.ContinueWith(t => Received(aReceiver, buffer, t));
        }

        private void Received(Receiver aReceiver, byte[] aBuffer, Task<int> aRead)
        {
            // Faulted or cancelled reads count as 0 bytes, so any failure ends the stream the same
            // way as the peer closing it.
            int bytes = aRead.Status == TaskStatus.RanToCompletion ? aRead.Result : 0;

            if (bytes == 0)
            {
                // Closing first cancels the connection and removes it from its owner before the
                // receiver hears that the stream has ended.
                Close();
                Complete(aReceiver.InvokeEndOfStream);
                return;
            }

            // receivers may keep the buffer they are given, so each gets its own
            var data = new byte[bytes];
            Array.Copy(aBuffer, data, bytes);

            if (aReceiver.Add(data))
            {
                // Bytes beyond what the receiver took are kept for the next Read.
                iExcess = aReceiver.Excess;
                Complete(aReceiver.InvokeCallback);
            }
            else
            {
                // The receiver is not full yet, so the next chunk is read into the same receiver.
                Receive(aReceiver);
            }
        }

        private void Complete(Action aCallback)
        {
            try
            {
                aCallback();
            }
            catch
            {
                // a request that cannot be handled ends its connection
                Close();
            }
        }

        #region ITcpStream Members

        public void ReadHeaders(Action<IEnumerable<string>> aCallback)
        {
            Read(new ReceiverHeaders((aLines, aBytes) =>
            {
                // Each line's bytes are decoded as UTF-8. A null from the receiver is passed on as
                // null.
                aCallback(aLines == null ? null : aLines.Select(x => Encoding.UTF8.GetString(x)).ToList());
            }));
        }

        public void Read(Receiver aReceiver)
        {
            byte[] excess = iExcess;
            iExcess = null;

            // If the leftover bytes do not fill the receiver, they stay added to it and the socket
            // supplies the rest.
            if (excess != null && aReceiver.Add(excess))
            {
                iExcess = aReceiver.Excess;
                // Task.Run keeps the callback off the caller's thread, the same as for reads from
                // the socket.
                Task.Run(() => Complete(aReceiver.InvokeCallback));
            }
            else
            {
                Receive(aReceiver);
            }
        }

        public void Write(byte[] aData)
        {
            // Writes block on the socket and are not tied to the cancellation token.
            iStream.Write(aData, 0, aData.Length);
        }

        public void Write(byte[] aBuffer, int aOffset, int aCount)
        {
            iStream.Write(aBuffer, aOffset, aCount);
        }

        public void Write(IEnumerable<byte[]> aSegments)
        {
            foreach (var segment in aSegments)
            {
                Write(segment);
            }
        }

        public void Flush()
        {
            iStream.Flush();
        }

        public CancellationToken CancellationToken
        {
            get { return iCancellation.Token; }
        }

        #endregion

        #region Private

        private readonly NetworkStream iStream;
        private readonly Action<TcpStream> iClosed;
        private readonly CancellationTokenSource iCancellation;
        private readonly object iLock;
        private byte[] iExcess;

        #endregion
    }
}

/*
 * Builds and writes an HTTP response on the connection's shared TCP stream. When it was created
 * with a previous response, it queues every write, headers included, until that response signals
 * completion through Join; PreviousComplete then sends the queue and marks this handler ready. The
 * status line and headers are written once, on the first body write or on Close, and a
 * Content-Length of 0 is added if none was set. This handler's own Join callbacks run only once it
 * is both closed and ready, which lets the next response wait on it in turn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using CyreTro.Tcp;

namespace CyreTro.Http
{
    /// <summary>
    /// Class implementing IHttpTxHandler and IHttpTxStream.
    /// </summary>
    /// <remarks>Writes due to calls to public methods of class not implementing
    /// IHttpTxStream will work like any normal object. Writes due to calls to
    /// methods of the IHttpTxStream interface can potentially be queued until
    /// after any previous response object has sent all its data</remarks>
    public class HttpTxHandler : IHttpTxHandler, IHttpTxStream
    {
        internal HttpTxHandler(IDictionary<int, string> aReasonPhrases, IHttpRx aRequest,
            ITcpStream aStream, IHttpTxHandler aPrevious)
        {
            iReasonPhrases = aReasonPhrases;
            iRequest = aRequest;
            iStream = aStream;
            iAdapter = new HttpTxStreamAdapter(this);

            iStatusCode = 200;
            iReasonPhrase = GetReasonPhrase(iStatusCode);
            iProtocol = aRequest.Protocol;
            iHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            iHeadersWritten = false;

            iLock = new object();
            iSendQueue = new Queue<byte[]>();
            iCallbacks = new List<Action>();

            // The first response on a connection may write at once; later ones subscribe to the
            // previous response and stay gated until it completes.
            if (aPrevious != null)
            {
                iReady = false;
                aPrevious.Join(PreviousComplete);
            }
            else
            {
                iReady = true;
            }

            iClosed = false;
        }

        /// <summary>
        /// Holding the lock for the whole method makes any concurrent StreamWrite wait, so queued
        /// bytes go out before later writes and before iReady flips. If Close already ran while
        /// this handler was gated, the Join callbacks it deferred are run here.
        /// </summary>
        private void PreviousComplete()
        {
            lock (iLock)
            {
                if (iSendQueue.Count > 0)
                {
                    try { iStream.Write(iSendQueue); }
                    catch { /* ignore errors, any failures will be caught the next
                               time the stream is read from */ }
                }

                if (iClosed)
                {
                    foreach (var callback in iCallbacks)
                    {
                        callback();
                    }
                }

                iReady = true;
            }
        }

        /// <summary>
        /// The table is checked first; otherwise the code's hundreds range picks a generic phrase.
        /// For example, an unlisted 418 gives "Client Error", and anything below 100 gives "Error".
        /// </summary>
        private string GetReasonPhrase(int aStatusCode)
        {
            string reasonPhrase;
            if (iReasonPhrases.TryGetValue(aStatusCode, out reasonPhrase))
            {
                return reasonPhrase;
            }

            if (aStatusCode >= 500) return "Server Error";
            if (aStatusCode >= 400) return "Client Error";
            if (aStatusCode >= 300) return "Redirection";
            if (aStatusCode >= 200) return "Successful";
            if (aStatusCode >= 100) return "Information";

            return "Error";
        }

        /// <summary>
        /// iHeadersWritten is set before any output, so the header block is produced at most once;
        /// changes to Headers, StatusCode or Protocol after that point are not sent.
        /// </summary>
        private void WriteHeaders()
        {
            if (!iHeadersWritten)
            {
                iHeadersWritten = true;

                // ensure a content-length header is always present
                if (!iHeaders.ContainsKey("Content-Length"))
                {
                    iHeaders.Add("Content-Length", new[] { "0" });
                }

                using (var ms = new MemoryStream())
                using (var sw = new StreamWriter(ms))
                {
                    sw.NewLine = "\r\n";
                    // Lines end in CRLF, and a header with several values produces one "Name:
                    // value" line per value.
                    sw.WriteLine("{0} {1} {2}", iProtocol, iStatusCode, iReasonPhrase);

                    foreach (var kvp in iHeaders)
                    {
                        foreach (var value in kvp.Value)
                        {
                            sw.WriteLine("{0}: {1}", kvp.Key, value);
                        }
                    }

                    sw.WriteLine();
                    // Closing the writer flushes its buffered text into ms before ToArray reads
                    // it.
                    sw.Close();

                    byte[] data = ms.ToArray();

                    lock (iLock)
                    {
                        if (iReady)
                        {
                            iStream.Write(data);
                        }
                        else
                        {
                            iSendQueue.Enqueue(data);
                        }
                    }
                }
            }
        }

        #region IHttpTxStream Members

        public void StreamClose()
        {
            Close();
        }

        public void StreamFlush()
        {
            iStream.Flush();
        }

        /// <summary>
        /// Headers are emitted first, so they always precede body bytes both in the queue and on
        /// the stream.
        /// </summary>
        public void StreamWrite(byte[] aBuffer, int aOffset, int aBytes)
        {
            WriteHeaders();

            lock (iLock)
            {
                if (iReady)
                {
                    iStream.Write(aBuffer, aOffset, aBytes);
                }
                else
                {
                    // A copy is queued because the caller may reuse aBuffer after this call
                    // returns.
                    var data = new byte[aBytes];
                    Array.Copy(aBuffer, aOffset, data, 0, aBytes);
                    iSendQueue.Enqueue(data);
                }
            }
        }

        #endregion

        #region IHttpTxHander Members

        public int StatusCode
        {
            get
            {
                return iStatusCode;
            }
            set
            {
                // Setting the status code replaces any custom reason phrase, so set ReasonPhrase
                // after StatusCode.
                iStatusCode = value;
                iReasonPhrase = GetReasonPhrase(value);
            }
        }

        public string ReasonPhrase
        {
            get
            {
                return iReasonPhrase;
            }
            set
            {
                iReasonPhrase = value;
            }
        }

        public string Protocol
        {
            get
            {
                return iProtocol;
            }
            set
            {
                iProtocol = value;
            }
        }

        public IDictionary<string, string[]> Headers
        {
            get
            {
                return iHeaders;
            }
        }

        public Stream Stream
        {
            get
            {
                return iAdapter;
            }
        }

        /// <summary>
        /// The callback runs immediately only when this response is closed and its queued output
        /// has been released. Otherwise it is kept and later run by Close (if ready by then) or by
        /// PreviousComplete (if closed by then).
        /// </summary>
        public void Join(Action aCallback)
        {
            lock (iLock)
            {
                if (iClosed && iReady)
                {
                    aCallback();
                }
                else
                {
                    iCallbacks.Add(aCallback);
                }
            }
        }

        /// <summary>
        /// A response closed without a body still sends its header. For example, StatusCode 404
        /// with no table entry yields "HTTP/1.1 404 Client Error", then "Content-Length: 0" and a
        /// blank line.
        /// </summary>
        public void Close()
        {
            lock (iLock)
            {
                if (iClosed)
                {
                    return;
                }
            }

            try
            {
                // ensure headers are written before closing
                WriteHeaders();
            }
            catch { /* ignore errors, any problems will be caught later */ }

            lock (iLock)
            {
                iClosed = true;

                if (iReady)
                {
                    foreach (var callback in iCallbacks)
                    {
                        callback();
                    }
                }
            }
        }

        #endregion

        #region Private

        private readonly IDictionary<int, string> iReasonPhrases;
        private readonly ITcpStream iStream;
        private readonly IHttpRx iRequest;
        private readonly Stream iAdapter;

        private int iStatusCode;
        private string iReasonPhrase;
        private string iProtocol;
        private readonly Dictionary<string, string[]> iHeaders;
        private bool iHeadersWritten;

        private readonly object iLock;
        private readonly Queue<byte[]> iSendQueue;
        private readonly List<Action> iCallbacks;
        private bool iReady;
        private bool iClosed;

        #endregion
    }
}

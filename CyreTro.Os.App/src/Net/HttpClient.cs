/*
 * Starts the request asynchronously, reads the reply in a thread-pool continuation and schedules
 * the callback with the bytes or null. Cancelling the token aborts the request, and the
 * registration is kept until Dispose.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ohLog;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Fetches the body of one web request and hands it over on the watchable thread. The body of
    /// an error reply is handed over too, since services explain their errors in it; null means no
    /// reply, or a cancelled request. A gzip body is unpacked.
    /// </summary>
    public class HttpClient : IDisposable
    {
        private readonly IWatchableThread iThread;
        private readonly ILog iLog;
        private CancellationTokenRegistration iRegistration;

        public HttpClient(IWatchableThread aThread, ILog aLog)
        {
            iThread = aThread;
            iLog = aLog;
        }

        public void Read(WebRequest aRequest, CancellationToken aToken, Action<byte[]> aCallback)
        {
            // Aborting makes the pending response fail, so a cancel ends up in the catch below
            // instead of waiting for the server.
            iRegistration = aToken.Register(aRequest.Abort);

            // The continuation runs on the default scheduler, so the blocking body read never
            // happens on the watchable thread.
            Task.Factory.FromAsync(aRequest.BeginGetResponse, aRequest.EndGetResponse, null).ContinueWith(t =>
            {
                byte[] bytes = null;
                try
                {
                    using (var response = t.Result)
                    {
                        bytes = ReadBody(response);
                    }
                }
                catch (AggregateException e)
                {
                    var webException = e.InnerException as WebException;
                    // An HTTP error reply arrives as a WebException that still carries a response;
                    // anything else, or any failure after cancelling, is only logged and leaves
                    // bytes null.
                    if (webException != null && webException.Response != null && !aToken.IsCancellationRequested)
                    {
                        bytes = ReadBody(webException.Response);
                    }
                    else
                    {
                        iLog.Write("HttpClient: " + aRequest.RequestUri + " failed: " + e.InnerException.Message + "\n");
                    }
                }
                // Cancellation is checked again here, so a cancel that lands while the body was
                // being read still gives null.
                iThread.Schedule(() => aCallback(aToken.IsCancellationRequested ? null : bytes));
            }, TaskScheduler.Default);
        }

        private static byte[] ReadBody(WebResponse aResponse)
        {
            using (var body = aResponse.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                // Only an exact gzip header is unpacked; any other encoding is returned as
                // received.
                if (aResponse.Headers["Content-Encoding"] == "gzip")
                {
                    using (var unzipped = new GZipStream(body, CompressionMode.Decompress))
                    {
                        unzipped.CopyTo(memory);
                    }
                }
                else
                {
                    body.CopyTo(memory);
                }
                return memory.ToArray();
            }
        }

        public void Dispose()
        {
            iRegistration.Dispose();
        }
    }
}

/*
 * Accepts loopback connections on a background thread and wraps each socket in a TcpStream tracked
 * in iStreams. Each stream goes to an HttpSessionProcessor, which calls back into Process for
 * every request. Process builds an OWIN-style environment dictionary, runs the handler and turns
 * its outcome into a status before calling aCompleted. Start must be called after the constructor
 * before requests are served. Stop ends the accept loop, then closes every stream still tracked,
 * and each closed stream removes itself through Closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.Tcp;

namespace CyreTro.Http
{
    /// <summary>
    /// An HTTP/1.1 server on a loopback port. Each request goes to the handler given to Start; a
    /// handler that returns null instead of a Task gets 404, one whose Task faults gets 500.
    /// </summary>
    public class HttpServer : IHttpSessionHandler
    {
        /// <summary>
        /// Listens on 127.0.0.1:aPort at once (0 picks a free port); requests wait for Start.
        /// </summary>
        public HttpServer(uint aPort)
        {
            iListener = new TcpListener(IPAddress.Loopback, (int)aPort);
            iListener.Start();
            // With aPort 0 this is the port the system picked; GetUri uses it.
            iPort = ((IPEndPoint)iListener.LocalEndpoint).Port;

            iStreams = new List<TcpStream>();
            iReasonPhrases = new Dictionary<int, string>
            {
                { 200, "OK" },
                { 304, "Not Modified" },
                { 404, "Not Found" },
                { 500, "Internal Server Error" },
            };
        }

        public void Start(Func<IHttpEnvironment, Task> aHandler)
        {
            iHandler = aHandler;
            iThread = new Thread(Accept);
            iThread.IsBackground = true;
            iThread.Start();
        }

        /// <summary>
        /// The absolute URI of the path made of aSegments, each escaped.
        /// </summary>
        public string GetUri(params string[] aSegments)
        {
            return String.Format("http://127.0.0.1:{0}/{1}", iPort, String.Join("/", aSegments.Select(Uri.EscapeDataString)));
        }

        /// <summary>
        /// Stops listening and closes every open connection.
        /// </summary>
        public void Stop()
        {
            // Stopping the listener makes AcceptSocket throw, which ends the accept loop so that
            // Join can return.
            iListener.Stop();
            if (iThread != null)
            {
                iThread.Join();
            }

            List<TcpStream> streams;
            lock (iStreams)
            {
                // The list is copied under the lock because each Close calls Closed, which removes
                // from iStreams. Closing while enumerating iStreams itself would change the list
                // mid-loop.
                streams = iStreams.ToList();
            }

            foreach (var stream in streams)
            {
                stream.Close();
            }
        }

        private void Accept()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = iListener.AcceptSocket();
                }
                catch
                {
                    return; // stopped
                }

                // NoDelay turns off Nagle's algorithm, so small responses are sent at once.
                socket.NoDelay = true;
                // Closed runs when this stream closes and takes it out of iStreams.
                var stream = new TcpStream(socket, Closed);
                lock (iStreams)
                {
                    iStreams.Add(stream);
                }

                // The processor gets the server as its session handler and the stream's Close as
                // its way to end the connection.
                new HttpSessionProcessor(stream, this, iReasonPhrases, stream.Close);
            }
        }

        private void Closed(TcpStream aStream)
        {
            lock (iStreams)
            {
                iStreams.Remove(aStream);
            }
        }

        #region IHttpSessionHandler Members

        void IHttpSessionHandler.Process(IHttpRx aRequest, IHttpTxHandler aResponse, CancellationToken aToken, Action aCompleted)
        {
            var environment = new Dictionary<string, object>
            {
                { "owin.RequestMethod", aRequest.Method },
                { "owin.RequestPathBase", String.Empty },
                { "owin.RequestPath", aRequest.Path },
                { "owin.RequestQueryString", aRequest.Query },
                { "owin.RequestProtocol", aRequest.Protocol },
                { "owin.RequestHeaders", aRequest.Headers },
                { "owin.RequestBody", aRequest.Stream },
                { "owin.ResponseHeaders", aResponse.Headers },
                { "owin.ResponseBody", aResponse.Stream },
                { "owin.CallCancelled", aToken },
                { "cyretro.Response", aResponse },
            };

            Task task;
            try
            {
                // A handler that throws is treated like one whose task faults, so it also gets
                // 500.
                task = iHandler(new HttpEnvironment(environment));
            }
            catch (Exception e)
            {
                task = Task.FromException(e);
            }

            if (task == null)
            {
                aResponse.StatusCode = 404;
                aCompleted();
                return;
            }

            // The continuation runs however the task ends. A cancelled task is not faulted, so it
            // keeps whatever status the handler set. aCompleted runs exactly once on every path.
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    aResponse.StatusCode = 500;
                }

                aCompleted();
            });
        }

        #endregion

        #region Private

        private readonly TcpListener iListener;
        private readonly int iPort;
        private readonly List<TcpStream> iStreams;
        /// <summary>
        /// Only these four status codes have reason phrases here.
        /// </summary>
        private readonly Dictionary<int, string> iReasonPhrases;
        private Func<IHttpEnvironment, Task> iHandler;
        private Thread iThread;

        #endregion
    }
}

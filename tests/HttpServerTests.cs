/*
 * Tests HttpServer with HttpRouter: each test starts a server on a port the OS picks, with an
 * "echo" handler mounted, then talks to it over a raw socket or HttpClient and stops it
 * afterwards. One test checks that pipelined requests on one connection are answered in order, and
 * one checks the 404 for an unmatched path. The other two mount an HttpWatchdog at the router's
 * root and check when its callback fires as its page fetches succeed or fail.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.Http;
using Xunit;

namespace Tests
{
    public class HttpServerTests
    {
        private static HttpServer StartServer(HttpRouter aRouter)
        {
            // a handler that echoes the path below its mount point and the request body
            aRouter.Add("echo", e => Task.Run(() =>
            {
                string body = new StreamReader(e.RequestBody()).ReadToEnd();
                // Path holds the decoded segments below the mount point: for "/echo/a%20b/c" it is
                // "a b" and "c", so the reply "a b/c:first" is 11 bytes, matching the expected
                // Content-Length.
                byte[] reply = Encoding.UTF8.GetBytes(String.Join("/", e.Path) + ":" + body);
                e.ResponseHeaders()["Content-Length"] = new[] { reply.Length.ToString() };
                e.ResponseBody().Write(reply, 0, reply.Length);
            }));
            // Port 0 lets the OS choose a free port, which the tests read back through GetUri.
            var server = new HttpServer(0);
            server.Start(aRouter.HandleRequest);
            return server;
        }

        private static HttpClient Client()
        {
            return new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(10) };
        }

        [Fact]
        public void FoundResourceAnswersPipelinedRequestsOnOneConnection()
        {
            var server = StartServer(new HttpRouter());
            try
            {
                using (var socket = new TcpClient("127.0.0.1", new Uri(server.GetUri()).Port))
                {
                    var stream = socket.GetStream();
                    // Both requests go out in one write; the second's Connection: close makes the
                    // server end the connection after answering, which is what lets ReadToEnd
                    // return.
                    byte[] requests = Encoding.ASCII.GetBytes(
                        "POST /echo/a%20b/c HTTP/1.1\r\nContent-Length: 5\r\n\r\nfirst" +
                        "POST /echo/x HTTP/1.1\r\nContent-Length: 6\r\nConnection: close\r\n\r\nsecond");
                    stream.Write(requests, 0, requests.Length);
                    // Bounds each read so a server that keeps the connection open fails the test
                    // instead of hanging it.
                    stream.ReadTimeout = 10000;
                    Assert.Equal(
                        "HTTP/1.1 200 OK\r\nContent-Length: 11\r\n\r\na b/c:first" +
                        "HTTP/1.1 200 OK\r\nContent-Length: 8\r\n\r\nx:second",
                        new StreamReader(stream).ReadToEnd());
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public async Task UnknownPathGets404()
        {
            var server = StartServer(new HttpRouter());
            try
            {
                using (var client = Client())
                {
                    var reply = await client.GetAsync(server.GetUri("nowhere"));
                    Assert.Equal(404, (int)reply.StatusCode);
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public async Task WatchdogReadsItsPageAndFiresOnceTheServerStops()
        {
            var router = new HttpRouter();
            var server = StartServer(router);
            var fired = new ManualResetEventSlim();
            using (var watchdog = new HttpWatchdog(p => server.GetUri(p.ToArray()), fired.Set, 50))
            using (var client = Client())
            {
                router.Add(null, watchdog.HandleRequest);
                watchdog.Start();

                // the watchdog's own fetches advance the page's counter
                string page = null;
                // Up to 100 tries 50 ms apart, until the page shows a counter other than 0.
                for (int i = 0; i < 100 && (page == null || page.Contains("<body>0<")); i++)
                {
                    Thread.Sleep(50);
                    page = await client.GetStringAsync(server.GetUri("watchdog.html"));
                }
                Assert.Matches("^<html><head></head><body>[1-9][0-9]*</body></html>$", page);
                Assert.False(fired.IsSet);

                // With the server gone, the watchdog's fetches fail, so the callback is expected
                // within 10 s.
                server.Stop();
                Assert.True(fired.Wait(10000));
            }
        }

        [Fact]
        public void WatchdogPollsAgainAfterANullUriAndFiresOnlyOnFailuresInARow()
        {
            var router = new HttpRouter();
            var server = StartServer(router);
            var fired = new ManualResetEventSlim();
            int asked = 0, fetched = 0;
            // the first poll finds no uri, and then every other fetch finds no page
            using (var watchdog = new HttpWatchdog(p => Interlocked.Increment(ref asked) == 1 ? null : server.GetUri(p.ToArray()), fired.Set, 50))
            {
                // Every even-numbered fetch gets null from the handler, so failures alternate with
                // successes and never come two in a row.
                router.Add(null, e => Interlocked.Increment(ref fetched) % 2 == 0 ? null : watchdog.HandleRequest(e));
                watchdog.Start();
                // Waits at most 200 × 50 ms, about 10 s, for ten fetches, stopping early if the
                // callback fires.
                for (int i = 0; i < 200 && Volatile.Read(ref fetched) < 10 && !fired.IsSet; i++)
                {
                    Thread.Sleep(50);
                }
                Assert.False(fired.IsSet);
                Assert.True(Volatile.Read(ref fetched) >= 10);
                server.Stop();
            }
        }
    }
}

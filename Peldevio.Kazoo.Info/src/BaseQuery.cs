/*
 * Fetches a URL or a prebuilt web request through an HttpClient tied to a watchable thread, parses
 * the returned bytes as XML of type T and passes the object to the caller's callback. Each DoQuery
 * call creates and disposes its own client, while one XmlSerializer for T serves every call on the
 * instance. A failed read or an unparsable body reaches the callback as default(T).
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml.Serialization;
using ohLog;
using CyreTro.Os.App;

namespace Peldevio.Kazoo.Info
{
    public abstract class BaseQuery<T>
    {
        protected const HttpStatusCode kTooManyRequests = (HttpStatusCode)429;

        protected readonly ILog iLog;
        protected readonly CancellationTokenSource iTokenSource = new CancellationTokenSource();

        private readonly XmlSerializer iSerializer = new XmlSerializer(typeof (T));

        protected BaseQuery(ILog aLog)
        {
            iLog = aLog;
        }

        protected void DoQuery(IWatchableThread aThread, CancellationToken aToken, string aUrl, Action<T> aCallback)
        {
            DoQuery(aThread, aToken, WebRequest.Create(aUrl), aCallback);
        }

        protected void DoQuery(IWatchableThread aThread, CancellationToken aToken, WebRequest aRequest, Action<T> aCallback)
        {
            var httpClient = new HttpClient(aThread, iLog);

            httpClient.Read(aRequest, aToken, (bytes) =>
                {
                    // Disposed as soon as the read reports back and before parsing, so the client
                    // is released before the callback runs.
                    httpClient.Dispose();

                    T result = default(T);
                    if (bytes == null)
                    {
                        iLog.Write("Sending of request failed\n");
                    }
                    else
                    {
                        using (Stream stream = new MemoryStream(bytes))
                        {
                            try
                            {
                                result = (T) iSerializer.Deserialize(stream);
                            }
                            catch (InvalidOperationException e)
                            {
                                iLog.Write("Failed to deserialize response: " + e + "\n");
                            }
                        }
                    }

                    aCallback(result);
                });
        }
    }
}

/*
 * Runs the request and response loop of one TCP connection. Each parsed request gets an
 * HttpTxHandler chained to the previous response, so responses leave in request order even if
 * handlers finish out of order. When a request's body is closed, the next request is read, unless
 * the request was HTTP/1.0 or carried "Connection: close". At the end of the connection, the final
 * callback waits until the last response has finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using CyreTro.Tcp;

namespace CyreTro.Http
{
    internal class HttpSessionProcessor
    {
        public HttpSessionProcessor(ITcpStream aStream, IHttpSessionHandler aHandler, Dictionary<int, string> aReasonPhrases, Action aCallback)
        {
            iStream = aStream;
            iHandler = aHandler;
            iReasonPhrases = aReasonPhrases;
            iCallback = aCallback;

            iParser = new HttpRxParser(aStream);
            iParser.Read(HandleFirstRequest);
        }

        private void HandleFirstRequest(IHttpRx aRequest)
        {
            // With no earlier response to wait for, a null first request ends the session at once.
            if (aRequest == null)
            {
                iCallback();
            }
            else
            {
                ProcesssRequest(aRequest);
            }
        }

        private void HandleRequest(IHttpRx aRequest)
        {
            if (aRequest == null)
            {
                // A null here means no more requests, so the final callback is deferred until the
                // most recent response is closed and has sent its data.
                iResponse.Join(iCallback);
            }
            else
            {
                ProcesssRequest(aRequest);
            }
        }

        private void ProcesssRequest(IHttpRx aRequest)
        {
            // The new response is built with the previous iResponse before that field is
            // overwritten; this is what creates the ordering chain.
            var response = new HttpTxHandler(iReasonPhrases, aRequest, iStream, iResponse);
            iResponse = response;

            bool httpVersion10 = aRequest.Protocol == "HTTP/1.0";
            string[] connectionValues;
            if (!aRequest.Headers.TryGetValue("Connection", out connectionValues))
            {
                connectionValues = null;
            }

            // Each Connection value is trimmed and compared exactly and case-sensitively with
            // "close".
            bool closeHeaderPresent = connectionValues == null
                ? false
                : connectionValues.Any(x => x.Trim() == "close");

            // only allow processing of a single request if http version
            // is 1.0 or a "Connection: close" header is present
            bool shouldClose = httpVersion10 || closeHeaderPresent;

            // The next read starts only after this request's body is closed, so the parser never
            // reads while the body is still being consumed from the same stream.
            aRequest.Join(() =>
            {
                if (shouldClose)
                {
                    HandleRequest(null);
                }
                else
                {
                    iParser.Read(HandleRequest);
                }
            });

            // When the handler finishes, closing both streams fires the Join callbacks above and
            // on the response.
            iHandler.Process(aRequest, response, iStream.CancellationToken, () =>
            {
                // tear down request streams when process completes
                aRequest.Stream.Close();
                response.Stream.Close();
            });
        }

        #region Private

        private readonly ITcpStream iStream;
        private readonly IHttpSessionHandler iHandler;
        private readonly Dictionary<int, string> iReasonPhrases;
        private readonly Action iCallback;

        private readonly HttpRxParser iParser;
        private IHttpTxHandler iResponse;

        #endregion
    }
}

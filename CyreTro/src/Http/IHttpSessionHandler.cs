using System;
using System.Threading;

namespace CyreTro.Http
{
    internal interface IHttpSessionHandler
    {
        /// <summary>
        /// Answers aRequest through aResponse and calls aCompleted when done.
        /// </summary>
        void Process(IHttpRx aRequest, IHttpTxHandler aResponse, CancellationToken aToken, Action aCompleted);
    }
}

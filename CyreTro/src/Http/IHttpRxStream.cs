using System;

namespace CyreTro.Http
{
    internal interface IHttpRxStream
    {
        /// <summary>
        /// aCallback runs once the request has been read to its end (at once if it already has).
        /// </summary>
        void Join(Action aCallback);
        void Close();
    }
}

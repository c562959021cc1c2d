/*
 * Waits for a handle to signal, or throws OperationCanceledException if the token is cancelled
 * first.
 */
using System.Threading;

using CyreTro.Tcp;

namespace CyreTro.Http
{
    internal static class HttpRxExtensions
    {
        public static void Wait(this WaitHandle aWaitHandle, CancellationToken aCancellationToken)
        {
            int index = WaitHandle.WaitAny(new[] { aWaitHandle, aCancellationToken.WaitHandle });
            // WaitAny reports the lowest signalled index, so when both signal together the handle
            // wins and nothing is thrown.
            if (index > 0)
            {
                aCancellationToken.ThrowIfCancellationRequested();
            }
        }
    }
}

/*
 * Exposes a scheduler's throttling settings read-only, plus calls for queuing, cancelling and
 * completing per-control URI changes.
 */
using System;

namespace CyreTro.Org
{
    public interface ICoreImageScheduler
    {
        bool EnableRequests { get; }
        int MaxRequests { get; }
        TimeSpan SleepPeriod { get; }
        void HandleLoadComplete(string aUri);
        void ScheduleUriChange(string aControlId, Func<bool> aCompleteRequest);
        void CancelUriChange(string aControlId);        
    }
}

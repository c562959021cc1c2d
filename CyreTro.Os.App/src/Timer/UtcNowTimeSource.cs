/*
 * Time source backed by the system clock, in UTC.
 */
using System;

namespace CyreTro.Os.App
{
    public class UtcNowTimeSource : ITimeSource
    {
        public DateTime GetTime()
        {
            return DateTime.UtcNow;
        }
    }
}

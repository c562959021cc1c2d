/*
 * Supplies the current time, letting timers use any clock.
 */
using System;

namespace CyreTro.Os.App
{
    public interface ITimeSource
    {
        DateTime GetTime();
    }
}

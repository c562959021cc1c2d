/*
 * Makes timers that run a given action when they fire.
 */
using System;

namespace CyreTro.Os.App
{
    public interface ITimerFactory
    {
        IWatchableThreadTimer CreateWatchableThreadTimer(Action aAction);
    }
}

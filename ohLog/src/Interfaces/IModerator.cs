/*
 * Declares a disposable type whose only added member, Signal, takes no arguments and returns
 * nothing.
 */
using System;

namespace ohLog.Interfaces
{
    public interface IModerator : IDisposable
    {
        void Signal();
    }
}

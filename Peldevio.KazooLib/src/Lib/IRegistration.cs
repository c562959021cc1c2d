/*
 * Registration state: a watchable job and the next contact time, a refresh with a bool callback,
 * and a reminder deferral.
 */
using CyreTro.Os.App;
using System;

namespace Peldevio.KazooLib.Lib
{
    public interface IRegistration
    {
        IWatchable<Job> Action { get; }
        IWatchable<DateTime> NextContact { get; }
        void Refresh( bool aForceContact, Action<bool> aCallback );
        bool RemindMeLater();
    }
}

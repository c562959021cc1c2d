/*
 * Declares app install, update and delete calls keyed by string id, and a watchable ordered
 * collection of app information.
 */
using System;

namespace CyreTro.Os.App
{
    public interface IAppManager : IDisposable
    {
        string Install(IAppFactory aAppFactory);
        string Install(string aZip);
        void Update(string aId, string aZip);
        void Delete(string aId);
        IWatchableOrdered<IWatchable<IAppInfo>> Apps { get; }
    }
}

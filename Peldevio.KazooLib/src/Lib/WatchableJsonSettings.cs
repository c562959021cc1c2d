/*
 * Holds one settings value of type T in a Watchable created on the given thread and pairs it with
 * the serialiser that converts T to and from JSON. Id is taken from the watchable, and Update
 * replaces the value through it. Dispose does nothing here, but subclasses may override it.
 */
using System;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public class WatchableJsonSettings<T> :
                IWatchableJsonSettings<T>, IDisposable
    where T : ISerialisableSettings
    {
        private Watchable<T> iWatchableSettings;
        private IJsonSerialiser<T> iSerialiser;

        public WatchableJsonSettings(IWatchableThread aWatchableThread, string aId, T aSettings, IJsonSerialiser<T> aSerialiser)
        {
            iSerialiser = aSerialiser;
            iWatchableSettings = new Watchable<T>(aWatchableThread, aId, aSettings);
        }
        #region IWatchableJsonSettings<T> Members

        public string Id
        {
            get
            {
                return iWatchableSettings.Id;
            }
        }

        public IWatchable<T> Settings
        {
            get
            {
                return iWatchableSettings;
            }
        }

        public void Update(T aSettings)
        {
            iWatchableSettings.Update(aSettings);
        }

        public IJsonSerialiser<T> Serialiser
        {
            get
            {
                return iSerialiser;
            }
        }

        #endregion

        public virtual void Dispose()
        {
        }
    }
}

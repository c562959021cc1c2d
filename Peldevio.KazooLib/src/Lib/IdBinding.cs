/*
 * Binding that also carries a settable string Id and exposes the watched value directly, reading
 * iWatchable.Value on each get rather than caching it.
 */
using System;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public class IdBinding<T> : Binding<T>
    {
        private string iId;
        private IWatchable<T> iWatchable;

        public IdBinding(string aId, IWatchable<T> aWatchable, Action<T> aAction)
            : base(aWatchable, aAction)
        {
            iId = aId;
            iWatchable = aWatchable;
        }

        public T Value
        {
            get { return iWatchable.Value; }
        }
        public string Id
        {
            get { return iId; }
            set { iId = value; }
        }

    }
}

using System;
using System.Collections.Generic;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The framework's one UPnP media server, shared by the apps: its identity and name. This
    /// host has no UPnP device stack to publish it on, so Start has nothing to announce.
    /// </summary>
    public class MediaUpnpServer
    {
        private readonly string iUdn;
        private readonly Watchable<string> iName;

        public MediaUpnpServer(IWatchableThread aThread)
        {
            iUdn = Guid.NewGuid().ToString();
            iName = new Watchable<string>(aThread, "name", string.Empty);
        }

        public string Udn
        {
            get { return iUdn; }
        }

        public IEnumerable<string> IconPath
        {
            get { return new string[0]; }
        }

        public IWatchable<string> Name
        {
            get { return iName; }
        }

        /// <summary>
        /// Must be called on the watchable thread.
        /// </summary>
        public void SetName(string aValue)
        {
            iName.Update(aValue);
        }

        public void Start(ITagManager aTagManager, IBrowsable aBrowsable, Func<IEnumerable<string>, string> aUriHandler, string[] aResource)
        {
        }
    }
}

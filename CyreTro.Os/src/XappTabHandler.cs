using System;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// One browser tab of an app within a session.
    /// </summary>
    public class XappTabHandler : IXappTabHandler, IDisposable
    {
        private readonly uint iId;
        private readonly string iApp;
        private readonly XappSession iSession;

        public XappTabHandler(uint aId, string aApp, XappSession aSession)
        {
            iId = aId;
            iApp = aApp;
            iSession = aSession;
        }

        public uint Id
        {
            get { return iId; }
        }

        public string App
        {
            get { return iApp; }
        }

        /// <summary>
        /// The tab's session now belongs to aUser.
        /// </summary>
        public void Login(IWatchable<IUser> aUser)
        {
            iSession.User = aUser;
        }

        /// <summary>
        /// An event the browser sent.
        /// </summary>
        public virtual void Receive(string aJson)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}

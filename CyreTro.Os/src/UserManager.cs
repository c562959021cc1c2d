using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The host's user accounts. This host has none, so the list stays empty and GetUser finds
    /// no one.
    /// </summary>
    public class UserManager : WatchableOrdered<IWatchable<IUser>>
    {
        public UserManager(IWatchableThread aThread)
            : base(aThread)
        {
        }

        /// <summary>
        /// Null when no user has the id.
        /// </summary>
        public IWatchable<IUser> GetUser(string aId)
        {
            return null;
        }
    }
}

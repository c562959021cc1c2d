/*
 * Wraps one id's entry in the shared topology credentials: when that entry exists every call is
 * forwarded with the id, and otherwise a private watchable holding unavailable credentials is used
 * and the calls do nothing or fail.
 */
using System;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// One service's account on a room's product. For a service the product does not offer, the
    /// credentials are unavailable and a login fails.
    /// </summary>
    internal class CredentialsSubscription : ICredentialsSubscription
    {
        private readonly ITopologyCredentials iCredentials;
        private readonly string iId;
        private readonly Watchable<ICredentials> iUnavailable;
        private readonly IWatchable<ICredentials> iWatchable;

        public CredentialsSubscription(IWatchableThread aThread, ITopologyCredentials aCredentials, string aId)
        {
            iId = aId;
            iWatchable = (aCredentials == null) ? null : aCredentials.Credentials(aId);
            if (iWatchable != null)
            {
                // iCredentials is kept only when it supplied a watchable, so null here is the
                // single test every method uses for the unavailable case.
                iCredentials = aCredentials;
            }
            else
            {
                // Available is false and the strings are empty; this watchable is owned here and
                // disposed in Dispose, unlike one obtained from aCredentials.
                iUnavailable = new Watchable<ICredentials>(aThread, aId, new StandardCredentials(false, string.Empty, false, false, string.Empty, string.Empty));
                iWatchable = iUnavailable;
            }
        }

        public IWatchable<ICredentials> Credentials
        {
            get { return iWatchable; }
        }

        public void Set(string aUser, string aPassword)
        {
            if (iCredentials != null)
            {
                iCredentials.Set(iId, aUser, aPassword);
            }
        }

        public void SetEnabled(bool aValue)
        {
            if (iCredentials != null)
            {
                iCredentials.SetEnabled(iId, aValue);
            }
        }

        /// <summary>
        /// The returned task is already complete whatever the forwarded Clear does.
        /// </summary>
        public Task Clear()
        {
            if (iCredentials != null)
            {
                iCredentials.Clear(iId);
            }
            return Task.CompletedTask;
        }

        public Task<string> Login()
        {
            return (iCredentials == null) ? Unavailable() : iCredentials.Login(iId);
        }

        public Task<string> ReLogin()
        {
            return (iCredentials == null) ? Unavailable() : iCredentials.ReLogin(iId);
        }

        /// <summary>
        /// Failing the task instead of throwing lets callers see the error where they await it.
        /// </summary>
        private Task<string> Unavailable()
        {
            return Task.FromException<string>(new InvalidOperationException(iId + " is not available"));
        }

        public void Dispose()
        {
            if (iUnavailable != null)
            {
                iUnavailable.Dispose();
            }
        }
    }
}

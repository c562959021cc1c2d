/*
 * Immutable credentials snapshot, filled once by the constructor.
 */
namespace CyreTro.Os.App
{
    public class StandardCredentials : ICredentials
    {
        /// <summary>
        /// Argument order differs from property order: availability, username, password flag,
        /// enabled, status, data.
        /// </summary>
        public StandardCredentials(bool aAvailable, string aUsername, bool aPassword, bool aEnabled, string aStatus, string aData)
        {
            Available = aAvailable;
            Username = aUsername;
            Password = aPassword;
            Enabled = aEnabled;
            Status = aStatus;
            Data = aData;
        }

        public bool Available { get; private set; }
        public string Data { get; private set; }
        public bool Enabled { get; private set; }
        /// <summary>
        /// A flag, not the password text.
        /// </summary>
        public bool Password { get; private set; }
        public string Status { get; private set; }
        public string Username { get; private set; }
    }
}

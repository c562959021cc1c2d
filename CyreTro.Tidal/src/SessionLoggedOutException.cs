using System;

namespace CyreTro.Tidal
{
    /// <summary>
    /// An exception type for a session that has logged out, carrying no message.
    /// </summary>
    public class SessionLoggedOutException : Exception
    {
        public SessionLoggedOutException() { }
    }
}

using System;

namespace CyreTro.Tidal
{
    /// <summary>
    /// An exception type for a session without authentication, carrying no message.
    /// </summary>
    public class UnauthenticatedSessionException : Exception
    {
        public UnauthenticatedSessionException() { }
    }
}

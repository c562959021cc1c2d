using System;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A streaming-service account on a player. Available is false when the player does not
    /// offer the service; Password tells whether one is stored; Status is empty or a JSON error;
    /// Data is filled once signed in.
    /// </summary>
    public interface ICredentials
    {
        bool Available { get; }
        string Data { get; }
        bool Enabled { get; }
        bool Password { get; }
        string Status { get; }
        string Username { get; }
    }

    public interface ICredentialsSubscription : IDisposable
    {
        IWatchable<ICredentials> Credentials { get; }
        void Set(string aUser, string aPassword);
        void SetEnabled(bool aValue);
        Task Clear();
        Task<string> Login();
        Task<string> ReLogin();
    }
}

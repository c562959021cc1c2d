using System;

using CyreTro.Os.App;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// What the runner offers the app: its options, the host's settings and reports.
    /// </summary>
    public interface IPlatformRunner
    {
        Action<bool> FocusChanged { set; }
        string InstallId { get; }
        ISystemInfo SystemInfo { get; }
        IWatchableThread WatchableThread { get; }

        bool ShowBetaUpdatesOption { get; }
        bool ShowCheckForUpdatesButton { get; }
        IWatchable<bool> BetaUpdates { get; }
        void SetBetaUpdates(bool aValue);
        void CheckForUpdates();

        IWatchable<IAppDimensions> AppDimensions { get; }
        IWatchable<IQueryOptions> QueryOptions { get; }
        bool ShowNetworkOption { get; }

        /// <summary>
        /// Gives aOption its saved value and saves each later change.
        /// </summary>
        void AddOption(Option aOption);
        void SetBackgroundColour(ColourInfo aColour);

        /// <summary>
        /// Calls aAvailable when reports can be sent, else aNotAvailable; aUpdateRequired is for
        /// a handler that refuses this version.
        /// </summary>
        void CheckForReportTo(Action aAvailable, Action aUpdateRequired, Action aNotAvailable);
        bool CanGenerateProcessDump { get; }
        void GenerateProcessDump();

        /// <summary>
        /// Sends a problem report or a suggestion; true when it was taken. aLog gets the handler's
        /// reply or the error.
        /// </summary>
        bool GenerateReport(string aName, string aEmail, string aComment, bool aIsEnhancement, out string aLog);

        bool ShowAutoLockOption { get; }
        WatchableOptionEnum<EAutoLock> AutoLock { get; }
        void SetAutoLock(EAutoLock aValue);

        IWatchable<string> WatchableUserName { get; }
        void SetUserName(string aValue);
        IWatchable<string> WatchableUserEmail { get; }
        void SetUserEmail(string aValue);

        /// <summary>
        /// Opens the app's page again.
        /// </summary>
        void Refresh();
    }
}

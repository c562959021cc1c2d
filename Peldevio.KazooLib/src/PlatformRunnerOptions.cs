/*
 * Collects what the hosting platform supplies to the shared app: flags for which options to show,
 * actions to invoke, and, for each stored preference, a watchable for reading and observing it
 * paired with an action for changing it. The constructor sets nothing, so every member keeps its
 * default of null or false until the host assigns it.
 */
using System;
using CyreTro.Os.App;
using CyreTro.Runner.Framework;

namespace Peldevio.KazooLib
{
    public class PlatformRunnerOptions : IPlatformRunnerOptions
    {
        public PlatformRunnerOptions()
        {
        }

        public Action<bool> FocusChanged { get; set; }

        public string InstallId { get; set; }
        public ISystemInfo SystemInfo { get; set; }

        /// <summary>
        /// These work as read-and-write pairs. Consumers watch the Watchable member for the current
        /// value and its changes, and call the matching Set member to change it. The two stay in
        /// step only if the host wires both to the same stored value.
        /// </summary>
        public IWatchable<bool> WatchableBetaUpdates { get; set; }
        public Action<bool> SetBetaUpdates { get; set; }

        public bool ShowBetaUpdatesOption { get; set; }
        public bool ShowCheckForUpdatesOption { get; set; }

        public Action CheckForUpdates { get; set; }
        /// <summary>
        /// Takes three actions as arguments. Which of them runs is decided by the assigned
        /// delegate.
        /// </summary>
        public Action<Action, Action, Action> CheckForReportTo { get; set; }

        public IWatchable<ServerOption> WatchableServerOption { get; set; }
        public Action<ServerOption> SetServerOption { get; set; }

        public IWatchable<string> WatchableRoomOption { get; set; }
        public Action<string> SetRoomOption { get; set; }

        public IWatchable<string> WatchableViewStateOption { get; set; }
        public Action<string> SetViewStateOption { get; set; }

        public IWatchable<string> WatchableNextRegistrationContactOption { get; set; }
        public Action<string> SetNextRegistrationContactOption { get; set; }

        public IWatchable<string> WatchableThemeOption { get; set; }
        public Action<string> SetThemeOption { get; set; }

        public IWatchable<string> WatchableTidalUserNameOption { get; set; }
        public Action<string> SetTidalUserNameOption { get; set; }

        public IWatchable<string> WatchableQobuzUserNameOption { get; set; }
        public Action<string> SetQobuzUserNameOption { get; set; }

        public IWatchable<string> WatchableTuneInUserNameOption { get; set; }
        public Action<string> SetTuneInUserNameOption { get; set; }

        public IWatchable<string> WatchableUserName { get; set; }
        public Action<string> SetUserName { get; set; }

        public IWatchable<string> WatchableEmail { get; set; }
        public Action<string> SetEmail { get; set; }

        public IWatchable<IQueryOptions> WatchableQueryOption { get; set; }

        public bool ShowNetworkSelection { get; set; }

        public Action ShowPreferences { get; set; }

        public Action Refresh { get; set; }

        public bool ShowAutoLockOption { get; set; }

        /// <summary>
        /// Auto-lock uses a WatchableOptionEnum instead of a plain watchable. Its EAutoLock values
        /// are the ones mapped in Str.kSettingsAutoLockDropdownLabels.
        /// </summary>
        public WatchableOptionEnum<EAutoLock> AutoLockOption { get; set; }
        public Action<EAutoLock> SetAutoLock { get; set; }

        public bool CanGenerateProcessDump { get; set; }
        public Action GenerateProcessDump { get; set; }

        /// <summary>
        /// Takes three strings and a flag and returns a ReportResult, whose Error and Message
        /// describe the outcome.
        /// </summary>
        public Func<string, string, string, bool, ReportResult> GenerateReport { get; set; }

        public IWatchable<IAppDimensions> WatchableAppDimension { get; set; }
    }
}

/*
 * Contract through which the hosting platform gives the app its install id, system information and
 * user options. Most options come as a pair: an IWatchable that reports the current value and an
 * Action that changes it. This covers beta updates, server, room, view state, next registration
 * contact, user name, email, theme, the Tidal, Qobuz and TuneIn user names, and auto lock. Boolean
 * Show and Can members sit beside some options. Report and process dump generation, refresh,
 * preferences and app dimensions come through the same object.
 */
using System;
using CyreTro.Os.App;
using CyreTro.Runner.Framework;

namespace Peldevio.KazooLib
{
    public interface IPlatformRunnerOptions
    {
        string InstallId { get; }

        ISystemInfo SystemInfo { get; }

        /// <summary>
        /// Set-only, so the app assigns a handler taking a bool and the implementation holds it.
        /// </summary>
        Action<bool> FocusChanged { set; }

        //Updates
        IWatchable<bool> WatchableBetaUpdates { get; }
        Action<bool> SetBetaUpdates { get; }
        bool ShowBetaUpdatesOption { get; }
        bool ShowCheckForUpdatesOption { get; }
        Action CheckForUpdates { get; }

        /// <summary>
        /// Unlike most actions here, it has a setter, so the app can replace it.
        /// </summary>
        Action<Action, Action, Action> CheckForReportTo { get; set; }

        // Server Options

        IWatchable<ServerOption> WatchableServerOption { get; }
        Action<ServerOption> SetServerOption { get; }

        IWatchable<string> WatchableRoomOption { get; }
        Action<string> SetRoomOption { get; }

        IWatchable<string> WatchableViewStateOption { get; }
        Action<string> SetViewStateOption { get; }

        IWatchable<string> WatchableNextRegistrationContactOption { get; }
        Action<string> SetNextRegistrationContactOption { get; }

        IWatchable<string> WatchableUserName { get; }
        Action<string> SetUserName { get; }
        IWatchable<String> WatchableEmail { get; }
        Action<String> SetEmail { get; }
        IWatchable<String> WatchableThemeOption { get; }
        Action<String> SetThemeOption { get; }

        IWatchable<string> WatchableTidalUserNameOption { get; }
        Action<string> SetTidalUserNameOption { get; }

        IWatchable<string> WatchableQobuzUserNameOption { get; }
        Action<string> SetQobuzUserNameOption { get; }
        IWatchable<string> WatchableTuneInUserNameOption { get; }
        Action<string> SetTuneInUserNameOption { get; }

        bool ShowAutoLockOption { get; }
        WatchableOptionEnum<EAutoLock> AutoLockOption { get; }
        Action<EAutoLock> SetAutoLock { get; }
        IWatchable<IQueryOptions> WatchableQueryOption { get; }
        bool ShowNetworkSelection { get; }

        Action ShowPreferences { get; set; }

        //Report
        bool CanGenerateProcessDump { get; }
        Action GenerateProcessDump { get; }

        Func<string, string, string, bool, ReportResult> GenerateReport { get; }
        Action Refresh { get; }

        // Dimensions

        IWatchable<IAppDimensions> WatchableAppDimension { get; }
    }
}

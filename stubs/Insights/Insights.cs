// Compile-only stand-in for Xamarin.Insights, the analytics and crash-report service that the Windows
// shell (CyreTro.Runner.Platform.Windows FrameworkRunner) starts. It is not served by NuGet here, and the
// shell does not run on this machine, so this holds only the members the shell calls, written from its
// calls: it keeps its state and sends nothing (there are no crash reports to purge).
using System;
using System.Threading.Tasks;

namespace Xamarin
{
    public static class Insights
    {
        /// <summary>
        /// The key that starts the service in debug mode, where nothing is sent.
        /// </summary>
        public const string DebugModeKey = "DEBUG_MODE_KEY";

        /// <summary>
        /// Raised at start when a crash report is waiting; the flag tells whether the crash was at startup.
        /// </summary>
        public static event EventHandler<bool> HasPendingCrashReport;

        public static bool IsInitialized { get; private set; }

        public static bool IsSuspended { get; set; }

        public static Task PurgePendingCrashReports()
        {
            return Task.CompletedTask;
        }

        public static void Initialize(string aApiKey, string aAppVersion, string aAppId)
        {
            IsInitialized = true;
        }

        public static void Terminate()
        {
            IsInitialized = false;
        }
    }
}

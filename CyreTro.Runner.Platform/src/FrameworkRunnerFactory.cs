using System;
using System.Linq;
using System.Runtime.InteropServices;

using CyreTro.Runner.Framework;

namespace CyreTro.Runner.Platform
{
    /// <summary>
    /// Runs an app without a window: its URL is printed for a browser to open, and it runs until
    /// SIGINT or SIGTERM, then everything is disposed.
    /// </summary>
    public static class FrameworkRunnerFactory
    {
        /// <summary>
        /// aAnalyticsApiKey is not used: this runner sends no analytics.
        /// </summary>
        public static void Run(IAppFactoryStandalone aAppFactory, string aAnalyticsApiKey)
        {
            var version = String.Format("{0}.{1}.{2}", aAppFactory.Version.Major, aAppFactory.Version.Minor, aAppFactory.Version.Build);
            var helper = new Helper(aAppFactory.LegacyAppId, version, new SystemInfo(), new PlatformPathsDefault(aAppFactory));

            using (var runner = new FrameworkRunnerConsole(helper, aAppFactory))
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; runner.Close(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; runner.Close(); }))
            {
                string url = Environment.GetCommandLineArgs().Where(a => a.StartsWith("kazoo://")).SingleOrDefault();
                if (url != null)
                {
                    // Uri.Query keeps the leading '?', which QueryOptions is given without.
                    string query = new Uri(url).Query;
                    if (query.StartsWith("?"))
                    {
                        query = query.Substring(1);
                    }
                    runner.OpenUrl(new QueryOptions(query));
                }
                runner.WaitUntilClosed();
            }
        }
    }
}

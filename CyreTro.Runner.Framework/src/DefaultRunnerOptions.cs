/*
 * Plain runner options with settable values; the update check interval defaults to four hours. One
 * desktop-options object is made per instance. It is returned both as its concrete type and,
 * explicitly, through IRunnerOptions, so a change made through either is seen by both.
 */
using System;

namespace CyreTro.Runner.Framework
{
    public class DefaultRunnerOptions : IRunnerOptions
    {
        private readonly RunnerOptionsDesktop iDesktopOptions = new RunnerOptionsDesktop();

        public string CrashReportSubmissionHandler { get; set; }
        public string CrashReportSupportEmail { get; set; }
        public string AutoUpdateFeedLocation { get; set; }
        public TimeSpan AutoUpdateCheckInterval { get; set; } = TimeSpan.FromHours(4);
        public string HelpUri { get; set; }
        public Action ShowPreferences { get; set; }

        public RunnerOptionsDesktop DesktopOptions
        {
            get { return iDesktopOptions; }
        }

        IRunnerOptionsDesktop IRunnerOptions.DesktopOptions
        {
            get { return iDesktopOptions; }
        }
    }
}

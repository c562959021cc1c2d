using System;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// What the app asks of the runner: window defaults, where reports go and where updates are found.
    /// </summary>
    public interface IRunnerOptions
    {
        IRunnerOptionsDesktop DesktopOptions { get; }
        string CrashReportSubmissionHandler { get; }
        string AutoUpdateFeedLocation { get; }
        TimeSpan AutoUpdateCheckInterval { get; }
    }
}

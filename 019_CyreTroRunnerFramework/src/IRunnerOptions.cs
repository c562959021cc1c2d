namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// What the app asks of the runner: window defaults and where reports go.
    /// </summary>
    public interface IRunnerOptions
    {
        IRunnerOptionsDesktop DesktopOptions { get; }
        string CrashReportSubmissionHandler { get; }
    }
}

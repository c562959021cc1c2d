namespace CyreTro.Os.App
{
    /// <summary>
    /// What a tab offers its app: the core controls, script statements and the tab's thread.
    /// </summary>
    public interface IXappFormsTabHandler
    {
        IContainerControl CreateContainer();
        ILabelControl CreateLabel(string aText);
        IObservableImageControl CreateImage(string aUri);
        IButtonControl CreateButton(string aText);
        IImageScheduler CreateImageScheduler();
        void Eval(string aJavascript);

        /// <summary>
        /// Shows aRoot as the page's content.
        /// </summary>
        void SetRoot(IContainerControl aRoot);
        IWatchableThread WatchableThread { get; }
    }

    /// <summary>
    /// Loads images a few at a time, with a pause between starts.
    /// </summary>
    public interface IImageScheduler : System.IDisposable
    {
        IObservableImageControl CreateImage(string aUri);
        bool EnableRequests { get; set; }
        int MaxRequests { get; set; }
        System.TimeSpan SleepPeriod { get; set; }
    }
}

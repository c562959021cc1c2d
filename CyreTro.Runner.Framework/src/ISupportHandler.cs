namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// What the runner gives the support: where the app's files and the user's data live.
    /// </summary>
    public interface ISupportHandler
    {
        string AppRoot { get; }
        string DataRoot { get; }
    }
}

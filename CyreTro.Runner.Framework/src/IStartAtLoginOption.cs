namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// Whether the platform starts the app when the user logs in.
    /// </summary>
    public interface IStartAtLoginOption
    {
        bool Enabled { get; set; }
    }
}

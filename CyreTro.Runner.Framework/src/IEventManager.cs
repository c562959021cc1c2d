namespace CyreTro.Runner
{
    /// <summary>
    /// A platform's source of window and system events; the runner keeps it while it runs.
    /// </summary>
    public interface IEventManager
    {
    }
}

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// The app's own view of an available update; null means the runner's.
    /// </summary>
    public interface IViewAutoUpdate
    {
    }
}

using CyreTro.Os.Support;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// The framework's support as a runner's app makes it.
    /// </summary>
    public interface ISupportStandalone : ISupport
    {
    }
}

/*
 * Pairs the display size with the window's placement as one immutable value.
 */
namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// The display and the app's window; either may be null while unknown.
    /// </summary>
    public interface IAppDimensions
    {
        Size DisplaySize { get; }
        Dimensions WindowDimensions { get; }
    }

    /// <summary>
    /// The runner replaces the whole value on each change, starting with both parts null. So
    /// watchers always see a display and a window that were read together.
    /// </summary>
    internal class AppDimensions : IAppDimensions
    {
        private readonly Size iDisplaySize;
        private readonly Dimensions iWindowDimensions;

        public AppDimensions(Size aDisplaySize, Dimensions aWindowDimensions)
        {
            iDisplaySize = aDisplaySize;
            iWindowDimensions = aWindowDimensions;
        }

        public Size DisplaySize
        {
            get { return iDisplaySize; }
        }

        public Dimensions WindowDimensions
        {
            get { return iWindowDimensions; }
        }
    }
}

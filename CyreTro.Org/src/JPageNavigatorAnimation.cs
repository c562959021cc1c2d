using CyreTro.Os.App;

namespace CyreTro.Org
{
    /// <summary>
    /// Animations available for this navigator library.
    /// </summary>
    public enum JPageNavigatorAnimation
    {
        /// <summary>
        /// Values are numbered explicitly, so reordering members keeps each stored number's
        /// meaning.
        /// </summary>
        SLIDE = 0,
        SLIDEBACK = 1,
        ZOOMIN = 2,
        ZOOMOUT = 3
    }
}

/*
 * Holds a window's left, top and size, fixed when built. The runner saves these four numbers to
 * its options as text and rebuilds a Dimensions from them at start.
 */
namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// A window's position and size.
    /// </summary>
    public class Dimensions
    {
        private readonly double iX;
        private readonly double iY;
        private readonly Size iSize;

        public Dimensions(double aX, double aY, Size aSize)
        {
            iX = aX;
            iY = aY;
            iSize = aSize;
        }

        public double X
        {
            get { return iX; }
        }

        public double Y
        {
            get { return iY; }
        }

        public Size Size
        {
            get { return iSize; }
        }
    }
}

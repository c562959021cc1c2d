/*
 * Holds an immutable width and height; the constructor accepts any doubles, including zero or
 * negative ones, without checking them.
 */
namespace CyreTro.Runner.Framework
{
    public class Size
    {
        private readonly double iWidth;
        private readonly double iHeight;

        public Size(double aWidth, double aHeight)
        {
            iWidth = aWidth;
            iHeight = aHeight;
        }

        public double Width
        {
            get { return iWidth; }
        }

        public double Height
        {
            get { return iHeight; }
        }
    }
}

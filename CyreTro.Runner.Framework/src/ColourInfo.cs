/*
 * Holds a colour as red, green, blue and alpha bytes, each from 0 to 255.
 */
namespace CyreTro.Runner.Framework
{
    public class ColourInfo
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }
    }
}

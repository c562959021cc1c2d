/*
 * Holds the codec, rates, bit depth and lossless flag that Helper.GetQualityFromData reads from
 * metadata; there, a zero numeric field means the tag was missing or did not parse.
 */
using CyreTro.Os.App;
using CyreTro.Tidal;

namespace Peldevio.KazooLib.Lib
{
    public class Quality
    {
        public string Codec;
        public uint SampleRate;
        public uint BitDepth;
        public uint BitRate;
        public bool Lossless;

        public Quality(string aCodec, uint aSampleRate, uint aBitDepth, uint aBitRate, bool aLossless)
        {
            Codec = aCodec;
            SampleRate = aSampleRate;
            BitDepth = aBitDepth;
            BitRate = aBitRate;
            Lossless = aLossless;
        }
    }
}

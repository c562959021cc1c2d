/*
 * Holds the highest sound quality as a string, with a shared constant for the lossless value.
 */
using System;

namespace CyreTro.Tidal
{
    public class Subscription
    {
        public Subscription()
        {
        }

        public string HighestSoundQuality { get; set; }

        public static String kLosslessQuality = "LOSSLESS";
    }
}

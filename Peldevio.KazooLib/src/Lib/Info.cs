/*
 * Holds the display text for one item: artwork location, title, two subtitles and a quality label.
 * The constructor sets each one to an empty string, so a new instance reads as blank rather than
 * null.
 */
using System;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public class Info
    {
        public Info()
        {
            ArtworkUri = System.String.Empty;
            Title = System.String.Empty;
            Subtitle1 = System.String.Empty;
            Subtitle2 = System.String.Empty;
            Quality = System.String.Empty;
        }

        public string ArtworkUri { get; set; }
        public string Title { get; set; }
        public string Subtitle1 { get; set; }
        public string Subtitle2 { get; set; }
        public string Quality { get; set; }
    }
}

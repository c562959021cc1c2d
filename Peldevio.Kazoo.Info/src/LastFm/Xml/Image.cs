/*
 * Maps a last.fm image element, whose size attribute gives the size and whose text is the URL.
 * ImageSize values rise with size so they can be compared, and an empty size maps to Unknown, the
 * lowest. Uri returns null for an empty URL instead of throwing.
 */
using System;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.LastFm.Xml
{
    public enum ImageSize
    {
        [XmlEnum("")]
        Unknown = 0,
        [XmlEnum("small")]
        Small = 1,
        [XmlEnum("medium")]
        Medium = 2,
        [XmlEnum("large")]
        Large = 3,
        [XmlEnum("extralarge")]
        ExtraLarge = 4,
        [XmlEnum("mega")]
        Mega = 5
    }

    [Serializable]
    public class Image : IImage
    {
        [XmlAttribute("size")]
        public ImageSize Size;

        [XmlText]
        public string Url;

        [XmlIgnore]
        public Uri Uri { get { return string.IsNullOrEmpty(Url) ? null : new Uri(Url); } } 

        public override string ToString()
        {
            return "Image { size: " + Size + ", Url: " + Url + " }";
        }
    }
}

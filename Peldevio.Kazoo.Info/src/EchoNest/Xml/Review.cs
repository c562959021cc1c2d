/*
 * One review in an Echo Nest artist's review list, deserialized by XmlSerializer. Every field,
 * including the dates and the image link, is kept as an unparsed string.
 */
using System;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [Serializable]
    [XmlRoot("review")]
    public class Review
    {
        [XmlElement("name")]
        public string Name;
        [XmlElement("url")]
        public string Url;
        [XmlElement("summary")]
        public string Summary;
        [XmlElement("date_found")]
        public string DateFound;
        [XmlElement("image_url")]
        public string ImageUrl;
        [XmlElement("release")]
        public string Release;
        [XmlElement("id")]
        public string Id;
    }
}

/*
 * One item in an Echo Nest artist's news list, read by XmlSerializer into strings. Dates stay as
 * the raw text the service sent.
 */
using System;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [Serializable]
    [XmlRoot("news")]
    public class News
    {
        [XmlElement("url")]
        public string Url;
        [XmlElement("id")]
        public string Id;
        [XmlElement("date_found")]
        public string DateFound;
        [XmlElement("name")]
        public string Name;
        [XmlElement("summary")]
        public string Summary;

    }
}

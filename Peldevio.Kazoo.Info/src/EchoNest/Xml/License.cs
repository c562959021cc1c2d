/*
 * Licence and attribution details attached to Echo Nest images and biographies, mapped field by
 * field from the license element, with every value kept as raw text.
 */
using System;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [Serializable]
    [XmlRoot("license")]
    public class License
    {
        [XmlElement("type")]
        public string Type;

        [XmlElement("attribution")]
        public string Attribution;

        [XmlElement("attribution-url")]
        public string AttributionUrl;

        [XmlElement("url")]
        public string Url;

        [XmlElement("version")]
        public string Version;
    }
}

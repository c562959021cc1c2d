/*
 * Maps the Echo Nest urls block as a urls element holding a second urls element. The outer class
 * only wraps the inner one, which carries the individual site links as strings.
 */
using System;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [Serializable]
    [XmlRoot("urls")]
    public class Urls
    {
        [XmlElement("urls")]
        public NestedUrls NestedUrls;
    }

    [Serializable]
    [XmlRoot("urls")]
    public class NestedUrls
    {
        [XmlElement("official_url")]
        public string OfficialUrl;
        [XmlElement("lastfm_url")]
        public string LastFmUrl;
        [XmlElement("twitter_url")]
        public string TwitterUrl;
        [XmlElement("myspace_url")]
        public string MySpaceUrl;
        [XmlElement("wikipedia_url")]
        public string WikipediaUrl;
        [XmlElement("mb_url")]
        public string MusicBrainzUrl;
    }
}

/*
 * Maps the Echo Nest XML reply onto plain classes for XmlSerializer. The response holds a status
 * and an artist. The artist holds lists of biographies, blogs, news, reviews and images, plus a
 * block of links. EchoNestArtistQuery reads only the status and the artist's images; the rest is
 * filled whenever the reply carries it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [Serializable]
    [XmlRoot("artist")]
    public class ArtistElement
    {
        [XmlElement("id")] 
        public string Id;

        [XmlElement("name")] 
        public string Name;

        [XmlArray("biographies")] 
        [XmlArrayItem("biography")] 
        public List<Biography> Biographies;

        [XmlArrayItem("blog")]
        [XmlArray("blogs")]
        public List<Blog> Blogs;

        /// <summary>
        /// News items sit in a news element whose children are also named news.
        /// </summary>
        [XmlArrayItem("news")]
        [XmlArray("news")]
        public List<News> News;

        [XmlArray("reviews")]
        [XmlArrayItem("review")]
        public List<Review> Reviews;

        [XmlArray("images")]
        [XmlArrayItem("image")]
        public List<Image> Images;

        [XmlElement("urls")]
        public Urls Urls;
    }

    [Serializable]
    [XmlRoot("response")]
    public class EchoNestResponse
    {
        [XmlElement("status")]
        public Status Status;

        [XmlElement("artist")]
        public ArtistElement Artist;
    }

    [Serializable]
    [XmlRoot("biography")]
    public class Biography
    {
        [XmlElement("text")]
        public string Text;
        [XmlElement("site")]
        public string Site;
        [XmlElement("url")]
        public string Url;
        [XmlElement("license")]
        public License License;
        /// <summary>
        /// XmlSerializer reads this as an xs:boolean, so the text must be true, false, 1 or 0, or
        /// deserialization fails.
        /// </summary>
        [XmlElement("truncated")]
        public bool Truncated;
    }

    [Serializable]
    [XmlRoot("blog")]
    public class Blog
    {
        [XmlElement("name")]
        public string Name;
        [XmlElement("url")]
        public string Url;
        [XmlElement("date_posted")]
        public string DatePosted;
        [XmlElement("date_found")]
        public string DateFound;
        [XmlElement("summary")]
        public string Summary;
        [XmlElement("id")]
        public string Id;
    }
}

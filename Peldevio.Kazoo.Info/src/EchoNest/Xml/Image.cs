/*
 * One Echo Nest image entry, filled in by XmlSerializer and handed out as an IImage whose Uri is
 * built from Url on each read.
 */
using System;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    [Serializable]
    [XmlRoot("image")]
    public class Image : IImage
    {
        [XmlElement("url")]
        public string Url;

        [XmlElement("width")]
        public int Width;

        [XmlElement("height")]
        public int Height;

        [XmlElement("aspect_ratio")]
        public double AspectRatio;

        [XmlElement("verified")]
        public bool Verified;

        [XmlElement("license")]
        public License License;

        /// <summary>
        /// Not part of the XML. The public constructor, which XmlSerializer uses, sets it true, and
        /// only Invalid() yields false.
        /// </summary>
        [XmlIgnore]
        public bool Valid { get; private set; }

        public static Image Invalid()
        {
            return new Image { Valid = false };
        }

        public Image()
        {
             // Default instances will be valid. Use Image.Invalid() for default instances that are not
            Valid = true;
        }

        [XmlIgnore]
        public Uri Uri
        {
            // Creates a new Uri on every access. A null or relative Url makes the Uri constructor
            // throw.
            get { return new Uri(Url);} 
        }
    }
}

/*
 * The artist element of a last.fm reply. Its repeated image elements gather into Images, and bio
 * maps to Biography.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.LastFm.Xml
{
    [Serializable]
    [XmlRoot("artist")]
    public class Artist
    {
        [XmlElement("image")]
        public List<Image> Images;

        [XmlElement("bio")] 
        public Bio Biography;
    }
}

/*
 * Reads only the summary element of a last.fm bio and returns it as IBiography.Text, with ToString
 * for log output.
 */
using System;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.LastFm.Xml
{
    [Serializable]
    public class Bio : IBiography
    {
        [XmlElement("summary")]
        public string Summary;

        [XmlIgnore]
        public string Text { get { return Summary; } }

        public override string ToString()
        {
            return "Bio { Summary: " + Summary + " }";
        }
    }
}

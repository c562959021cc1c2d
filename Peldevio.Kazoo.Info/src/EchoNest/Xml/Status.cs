/*
 * Maps the status block of an Echo Nest reply, turning its numeric code text into EStatusCode for
 * EchoNestArtistQuery to branch on.
 */
using System;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.EchoNest.Xml
{
    /// <summary>
    /// Only the texts -1 to 5 parse. Any other code makes XmlSerializer throw, and BaseQuery then
    /// passes null on.
    /// </summary>
    public enum EStatusCode
    {
        [XmlEnum("-1")]
        eUnknown = -1,
        [XmlEnum("0")]
        eSuccess = 0,
        [XmlEnum("1")]
        eInvalidApiKey = 1,
        [XmlEnum("2")]
        eMethodAccessDenied = 2,
        [XmlEnum("3")]
        eRateLimitExceeded = 3,
        [XmlEnum("4")]
        eMissingParameter = 4,
        [XmlEnum("5")]
        eInvalidParameter = 5
    }

    [Serializable]
    [XmlRoot("status")]
    public class Status
    {
        [XmlElement("version")]
        public string Version;
        [XmlElement("code")]
        public EStatusCode Code;
        [XmlElement("message")]
        public string Message { get; set; }

        public override string ToString()
        {
            return Code + ": " + Message;
        }
    }
}

/*
 * A last.fm error element. The code attribute maps to EErrorCode, the element text becomes
 * Message, and ToString joins both for logs.
 */
using System;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.LastFm.Xml
{
    [Serializable]
    public class Error
    {
        [XmlAttribute("code")]
        public EErrorCode Code;

        [XmlText]
        public string Message;

        public override string ToString()
        {
            return Code + ": " + Message;
        }
    }
}

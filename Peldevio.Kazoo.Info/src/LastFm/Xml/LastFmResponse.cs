/*
 * Maps the root lfm element of a last.fm reply: a status attribute plus an artist or an error
 * element. Error code text is translated by its XmlEnum name, so the C# value differs from the
 * number sent. For example, 6 becomes eInvalidParameters, which is 4, so comparisons must use enum
 * members rather than casts. Code text with no entry, such as 19 or 28, cannot be parsed, and
 * BaseQuery then hands on null for the whole reply.
 */
using System;
using System.Xml.Serialization;

namespace Peldevio.Kazoo.Info.LastFm.Xml
{
    /// <summary>
    /// Only ok and failed are accepted. Any other status text makes deserialization fail.
    /// </summary>
    public enum StatusCode
    {
        [XmlEnum("ok")]
        Ok = 0,

        [XmlEnum("failed")]
        Failed = 1
    }

    public enum EErrorCode
    {
        [XmlEnum("2")]
        eInvalidService = 0,

        [XmlEnum("3")]
        eInvalidMethod = 1,

        [XmlEnum("4")]
        eAuthenticationFailed = 2,

        [XmlEnum("5")]
        eInvalidFormat = 3,

        [XmlEnum("6")]
        eInvalidParameters = 4,

        [XmlEnum("7")]
        eInvalidResourceSpecified = 5,

        [XmlEnum("8")]
        eOperationFailed = 6,

        [XmlEnum("9")]
        eInvalidSessionKey = 7,

        [XmlEnum("10")]
        eInvalidAPIKey = 8,

        [XmlEnum("11")]
        eServiceOffline = 9,

        [XmlEnum("12")]
        eSubscribersOnly = 10,

        [XmlEnum("13")]
        eInvalidMethodSignature = 11,

        [XmlEnum("14")]
        eUnauthorizedToken = 12,

        [XmlEnum("15")]
        eItemNotAvailableForStreaming = 13,

        [XmlEnum("16")]
        eServiceUnavailable = 14,

        [XmlEnum("17")]
        eUserLoginRequired = 15,

        [XmlEnum("18")]
        eUserTrialExpired = 16,

        [XmlEnum("20")]
        eNotEnoughContent = 17,

        [XmlEnum("21")]
        eNotEnoughMembers = 18,

        [XmlEnum("22")]
        eNotEnoughFans = 19,

        [XmlEnum("23")]
        eNotEnoughNeighbours = 20,

        [XmlEnum("24")]
        eNoPeakRadio = 21,

        [XmlEnum("25")]
        eRadioNotFound = 22,

        [XmlEnum("26")]
        eAPIKeySuspended = 23,

        [XmlEnum("27")]
        eDeprecated = 24,

        [XmlEnum("29")]
        eRateLimitExceeded = 25
    }

    [Serializable]
    [XmlRoot("lfm")]
    public class LastFmResponse
    {
        [XmlAttribute("status")]
        public StatusCode Status;

        [XmlElement("artist")]
        public Artist Artist;

        [XmlElement("error")]
        public Error Error;
    }
}

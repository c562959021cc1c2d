/*
 * Describes a served file by its bytes, MIME type and last-modified time. XappResource holds the
 * three values given to its constructor and returns them unchanged.
 */
using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A file served under /res.
    /// </summary>
    public interface IXappResource
    {
        DateTime LastModifiedTime { get; }
        byte[] Bytes { get; }
        string MimeType { get; }
    }

    public class XappResource : IXappResource
    {
        private readonly byte[] iBytes;
        private readonly string iMimeType;
        private readonly DateTime iLastModifiedTime;

        public XappResource(byte[] aBytes, string aMimeType, DateTime aLastModifiedTime)
        {
            // The array is stored as given, not copied, so later writes to it by the caller show
            // through Bytes.
            iBytes = aBytes;
            iMimeType = aMimeType;
            iLastModifiedTime = aLastModifiedTime;
        }

        public DateTime LastModifiedTime
        {
            get { return iLastModifiedTime; }
        }

        public byte[] Bytes
        {
            get { return iBytes; }
        }

        public string MimeType
        {
            get { return iMimeType; }
        }
    }
}

/*
 * Four immutable value holders, each pairing an Enabled flag with what the room reported; every
 * value is set once by the constructor.
 */
namespace CyreTro.Os.App
{
    // What a room is playing, as the info controller reports it. Enabled is false when the room
    // cannot tell.

    /// <summary>
    /// The current source: its name and type ("Playlist", "Radio", "Receiver", "Analog", ...).
    /// </summary>
    public class RoomChannel
    {
        /// <summary>
        /// Arguments map straight to properties with no checks, so null names or types are kept as
        /// given.
        /// </summary>
        public RoomChannel(bool aEnabled, string aName, string aType)
        {
            Enabled = aEnabled;
            Name = aName;
            Type = aType;
        }

        public bool Enabled { get; private set; }
        public string Name { get; private set; }
        public string Type { get; private set; }
    }

    /// <summary>
    /// Format of the current stream: sample rate, bit depth, bit rate, codec name and whether it is
    /// lossless.
    /// </summary>
    public class RoomDetails
    {
        public RoomDetails(bool aEnabled, uint aSampleRate, uint aBitDepth, uint aBitRate, string aCodecName, bool aLossless)
        {
            Enabled = aEnabled;
            SampleRate = aSampleRate;
            BitDepth = aBitDepth;
            BitRate = aBitRate;
            CodecName = aCodecName;
            Lossless = aLossless;
        }

        public bool Enabled { get; private set; }
        public uint SampleRate { get; private set; }
        public uint BitDepth { get; private set; }
        public uint BitRate { get; private set; }
        public string CodecName { get; private set; }
        public bool Lossless { get; private set; }
    }

    /// <summary>
    /// Metadata of the item the room is playing now.
    /// </summary>
    public class RoomMetadata
    {
        public RoomMetadata(bool aEnabled, IMediaMetadata aMetadata)
        {
            Enabled = aEnabled;
            Metadata = aMetadata;
        }

        public bool Enabled { get; private set; }
        public IMediaMetadata Metadata { get; private set; }
    }

    /// <summary>
    /// Metatext reported for the room, held in the same metadata type as RoomMetadata.
    /// </summary>
    public class RoomMetatext
    {
        public RoomMetatext(bool aEnabled, IMediaMetadata aMetatext)
        {
            Enabled = aEnabled;
            Metatext = aMetatext;
        }

        public bool Enabled { get; private set; }
        public IMediaMetadata Metatext { get; private set; }
    }
}

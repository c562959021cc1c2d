using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os
{
    // The services of a device as the topology layers use them. Metadata travels as a dictionary
    // keyed by the names of DeviceMetadata; a track or object without a key lacks that field.

    public class DeviceSource
    {
        public DeviceSource(string aName, string aType, bool aVisible)
        {
            Name = aName;
            Type = aType;
            Visible = aVisible;
        }

        public string Name { get; private set; }
        public string Type { get; private set; }
        public bool Visible { get; private set; }
    }

    public class DeviceTrack
    {
        public DeviceTrack(uint aId, IDictionary<string, string> aMetadata)
        {
            Id = aId;
            Metadata = aMetadata;
        }

        public uint Id { get; private set; }
        public IDictionary<string, string> Metadata { get; private set; }
    }

    public interface IDeviceProduct : IDeviceService
    {
        string Room { get; }
        string Name { get; }
        string ManufacturerName { get; }
        string ModelName { get; }
        string ProductImageUri { get; }
        string ProductId { get; }
        bool Standby { get; }
        IList<DeviceSource> Sources { get; }
        uint SourceIndex { get; }
        void SetStandby(bool aValue);
        void SetSourceIndex(uint aIndex);
    }

    public interface IDeviceVolume : IDeviceService
    {
        uint Volume { get; }
        uint VolumeLimit { get; }
        bool Mute { get; }
        void VolumeInc();
        void VolumeDec();
        void SetMute(bool aValue);
    }

    /// <summary>
    /// What the current source plays: track metadata, stream metatext and the audio format.
    /// </summary>
    public interface IDeviceInfo : IDeviceService
    {
        IDictionary<string, string> Metadata { get; }
        IDictionary<string, string> Metatext { get; }
        uint SampleRate { get; }
        uint BitDepth { get; }
        uint BitRate { get; }
        string CodecName { get; }
        bool Lossless { get; }
    }

    public interface IDeviceTime : IDeviceService
    {
        uint Seconds { get; }
        uint Duration { get; }
    }

    /// <summary>
    /// TransportState is one of "Playing", "Paused", "Stopped", "Buffering" and "Waiting".
    /// </summary>
    public interface IDeviceTransport : IDeviceService
    {
        string TransportState { get; }
        void Play();
        void Pause();
        void Stop();
    }

    /// <summary>
    /// The queue. Tracks are addressed by id; Id is the current track, 0 for none, and an after-id
    /// of 0 means the top.
    /// </summary>
    public interface IDevicePlaylist : IDeviceTransport
    {
        IList<DeviceTrack> Tracks { get; }
        uint Id { get; }
        bool Shuffle { get; }
        bool Repeat { get; }
        string ProtocolInfo { get; }
        void Next();
        void Previous();
        void SeekSecondAbsolute(uint aSeconds);
        void SeekId(uint aId);
        Task<uint> Insert(uint aAfterId, string aUri, IDictionary<string, string> aMetadata);
        void DeleteId(uint aId);
        void DeleteAll();
        void MoveId(uint aId, uint aAfterId);
        void SetShuffle(bool aValue);
        void SetRepeat(bool aValue);
    }

    /// <summary>
    /// Presets carry their stream uri in their metadata; Id is the preset playing, 0 for a channel
    /// set by uri.
    /// </summary>
    public interface IDeviceRadio : IDeviceTransport
    {
        IList<DeviceTrack> Presets { get; }
        uint Id { get; }
        void SetId(uint aId, string aUri);
        void SetChannel(string aUri, IDictionary<string, string> aMetadata);
    }

    /// <summary>
    /// A multi-room sender: the stream of the room it belongs to, at Uri.
    /// </summary>
    public interface IDeviceSender : IDeviceService
    {
        string Room { get; }
        string Uri { get; }
    }

    /// <summary>
    /// A multi-room receiver, playing the sender at Uri.
    /// </summary>
    public interface IDeviceReceiver : IDeviceTransport
    {
        string Uri { get; }
        void SetSender(string aUri);
    }

    public class DeviceCredentials
    {
        public DeviceCredentials(string aUsername, bool aPassword, bool aEnabled, string aStatus, string aData)
        {
            Username = aUsername;
            Password = aPassword;
            Enabled = aEnabled;
            Status = aStatus;
            Data = aData;
        }

        public string Username { get; private set; }
        public bool Password { get; private set; }
        public bool Enabled { get; private set; }
        public string Status { get; private set; }
        public string Data { get; private set; }
    }

    /// <summary>
    /// Streaming-service accounts held by the player, by service id. Get returns null for a
    /// service it does not know; Login and ReLogin give a token.
    /// </summary>
    public interface IDeviceCredentials : IDeviceService
    {
        IEnumerable<string> Ids { get; }
        DeviceCredentials Get(string aId);
        void Set(string aId, string aUsername, string aPassword);
        void Clear(string aId);
        void SetEnabled(string aId, bool aValue);
        Task<string> Login(string aId);
        Task<string> ReLogin(string aId);
    }

    /// <summary>
    /// An object of a media server. Type is empty for a track, else "album", "artist", "genre",
    /// "composer" or "folder".
    /// </summary>
    public class DeviceObject
    {
        public DeviceObject(string aId, string aType, IDictionary<string, string> aMetadata)
        {
            Id = aId;
            Type = aType;
            Metadata = aMetadata;
        }

        public string Id { get; private set; }
        public string Type { get; private set; }
        public IDictionary<string, string> Metadata { get; private set; }
    }

    /// <summary>
    /// The result of a query, read a page at a time.
    /// </summary>
    public interface IDeviceContent
    {
        uint Total { get; }
        /// <summary>
        /// For a list in title order, where each of "#A..Z+" starts (28 indices), else null.
        /// </summary>
        IEnumerable<uint> Alpha { get; }
        Task<IList<DeviceObject>> Read(uint aIndex, uint aCount);
    }

    /// <summary>
    /// A media server's library. The root container is "0". List and Match take a key of
    /// "album", "artist", "genre", "composer" or "title"; a match value ending in '*' matches the
    /// start of any word.
    /// </summary>
    public interface IDeviceContentDirectory
    {
        string Name { get; }
        string ManufacturerName { get; }
        /// <summary>
        /// Whether the library can be listed by field (else only its folder tree is browsed) and
        /// searched.
        /// </summary>
        bool CanList { get; }
        bool CanSearch { get; }
        Task<IDeviceContent> Browse(string aId);
        Task<IDeviceContent> List(string aKey);
        Task<IDeviceContent> Match(string aKey, string aValue);
        Task<IDeviceContent> Search(string aValue);
    }
}

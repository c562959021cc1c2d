using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    // The rooms as the topology layers give them to the house. Everything is read and called on
    // the network's thread.

    /// <summary>
    /// A room and the product that stands for it; a room whose product changes comes again as a
    /// new room.
    /// </summary>
    public interface ITopologyRoom
    {
        string Name { get; }
        ITopologyGroup Group { get; }
    }

    /// <summary>
    /// A product with its services; a service the product lacks is null. ListeningTo is the group
    /// whose sender this one's receiver plays (null when none), Listeners the groups playing its
    /// sender.
    /// </summary>
    public interface ITopologyGroup
    {
        ITopologyRegistration Registration { get; }
        IWatchable<bool> Standby { get; }
        void SetStandby(bool aValue);
        IWatchable<IEnumerable<ITopologySource>> Sources { get; }
        IWatchable<ITopologySource> Source { get; }
        ITopologyVolume Volume { get; }
        ITopologyInfo Info { get; }
        ITopologyTime Time { get; }
        ITopologyPlaylist Playlist { get; }
        ITopologyRadio Radio { get; }
        ITopologyReceiver Receiver { get; }
        ITopologyCredentials Credentials { get; }
        IWatchable<ITopologySender> Sender { get; }
        IWatchable<ITopologyGroup> ListeningTo { get; }
        IWatchable<IEnumerable<ITopologyGroup>> Listeners { get; }
    }

    /// <summary>
    /// One of a product's sources; Select makes it the current one.
    /// </summary>
    public interface ITopologySource
    {
        uint Index { get; }
        string Name { get; }
        string Type { get; }
        bool Visible { get; }
        void Select();
    }

    public interface ITopologyRegistration
    {
        string ProductId { get; }
        string ManufacturerName { get; }
        string ModelName { get; }
        string ProductImageUri { get; }
        string Room { get; }
    }

    public interface ITopologyVolume
    {
        IWatchable<uint> Volume { get; }
        IWatchable<uint> VolumeLimit { get; }
        IWatchable<bool> Mute { get; }
        void VolumeInc();
        void VolumeDec();
        void SetMute(bool aValue);
    }

    public interface ITopologyInfo
    {
        IWatchable<RoomDetails> Details { get; }
        IWatchable<RoomMetadata> Metadata { get; }
        IWatchable<RoomMetatext> Metatext { get; }
    }

    public interface ITopologyTime
    {
        IWatchable<uint> Seconds { get; }
        IWatchable<uint> Duration { get; }
    }

    public interface ITopologyTransport
    {
        IWatchable<string> TransportState { get; }
        void Play();
        void Pause();
        void Stop();
    }

    /// <summary>
    /// A queue entry or radio preset; its metadata holds its uri.
    /// </summary>
    public interface ITopologyTrack
    {
        uint Id { get; }
        IMediaMetadata Metadata { get; }
    }

    /// <summary>
    /// Id is the current track, 0 for none; an after-id of 0 means the top.
    /// </summary>
    public interface ITopologyPlaylist : ITopologyTransport
    {
        IWatchable<IList<ITopologyTrack>> Tracks { get; }
        IWatchable<uint> Id { get; }
        IWatchable<bool> Shuffle { get; }
        IWatchable<bool> Repeat { get; }
        string ProtocolInfo { get; }
        void Next();
        void Previous();
        void SeekSecondAbsolute(uint aSeconds);
        void SeekId(uint aId);
        Task<uint> Insert(uint aAfterId, string aUri, IMediaMetadata aMetadata);
        void DeleteId(uint aId);
        void DeleteAll();
        void MoveId(uint aId, uint aAfterId);
        void SetShuffle(bool aValue);
        void SetRepeat(bool aValue);
    }

    public interface ITopologyRadio : ITopologyTransport
    {
        IWatchable<IList<ITopologyTrack>> Presets { get; }
        IWatchable<uint> Id { get; }
        void SetId(uint aId, string aUri);
        void SetChannel(string aUri, IMediaMetadata aMetadata);
    }

    public interface ITopologySender
    {
        string Uri { get; }
    }

    public interface ITopologyReceiver : ITopologyTransport
    {
        IWatchable<string> Uri { get; }
        void SetSender(string aUri);
    }

    /// <summary>
    /// The accounts held by the product; Credentials gives null for a service it does not know.
    /// </summary>
    public interface ITopologyCredentials
    {
        IWatchable<ICredentials> Credentials(string aId);
        void Set(string aId, string aUsername, string aPassword);
        void SetEnabled(string aId, bool aValue);
        void Clear(string aId);
        Task<string> Login(string aId);
        Task<string> ReLogin(string aId);
    }
}

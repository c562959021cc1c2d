using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    public interface IVolumeController : IDisposable
    {
        string Name { get; }
        IWatchable<bool> HasVolume { get; }
        IWatchable<uint> Volume { get; }
        IWatchable<uint> VolumeLimit { get; }
        IWatchable<bool> Mute { get; }
        void VolumeInc();
        void VolumeDec();
        void SetMute(bool aValue);
    }

    /// <summary>
    /// The transport of the room's current source. TransportState is "Playing", "Paused",
    /// "Stopped", "Buffering" or "Waiting".
    /// </summary>
    public interface IStandardRoomController : IDisposable
    {
        IWatchable<bool> HasSourceControl { get; }
        IWatchable<string> TransportState { get; }
        IWatchable<bool> CanPause { get; }
        IWatchable<bool> CanSkip { get; }
        IWatchable<bool> CanSeek { get; }
        IWatchable<bool> HasPlayMode { get; }
        IWatchable<bool> Shuffle { get; }
        IWatchable<bool> Repeat { get; }
        IWatchable<bool> HasInfoNext { get; }
        IWatchable<IInfoMetadata> InfoNext { get; }
        void SetShuffle(bool aValue);
        void SetRepeat(bool aValue);
        void Play();
        void Pause();
        void Stop();
        void Previous();
        void Next();
        void Seek(uint aSeconds);
    }

    /// <summary>
    /// Metadata is null when there is nothing to tell.
    /// </summary>
    public interface IInfoMetadata
    {
        IMediaMetadata Metadata { get; }
    }

    public interface IStandardRoomInfo : IDisposable
    {
        IWatchable<RoomChannel> Channel { get; }
        IWatchable<RoomDetails> Details { get; }
        IWatchable<RoomMetadata> Metadata { get; }
        IWatchable<RoomMetatext> Metatext { get; }
    }

    public interface IStandardRoomTime : IDisposable
    {
        IWatchable<bool> HasTime { get; }
        IWatchable<uint> Seconds { get; }
        IWatchable<uint> Duration { get; }
    }

    /// <summary>
    /// Puts media from an endpoint in the room's queue: Play plays it after the current track,
    /// PlayNext puts it there, PlayLater at the end. Containers are expanded to their tracks and
    /// aFilter picks the tracks to insert; aInsertedCount gets how many were.
    /// </summary>
    public interface IStandardPlaylistWriter : IDisposable
    {
        IWatchable<bool> InsertAvailable { get; }
        void Play(IProxyMediaEndpoint aEndpoint, IEnumerable<IMediaDatum> aData, Func<IMediaDatum, bool> aFilter, Action<int> aInsertedCount, Action<string> aError);
        void PlayNext(IProxyMediaEndpoint aEndpoint, IEnumerable<IMediaDatum> aData, Func<IMediaDatum, bool> aFilter, Action<int> aInsertedCount, Action<string> aError);
        void PlayLater(IProxyMediaEndpoint aEndpoint, IEnumerable<IMediaDatum> aData, Func<IMediaDatum, bool> aFilter, Action<int> aInsertedCount, Action<string> aError);
        void Delete(IEnumerable<IMediaPresetIdentifier> aPresets);
        void DeleteAll();

        /// <summary>
        /// Moves the presets, in order, after aAfterOrNull, or to the top when it is null.
        /// </summary>
        void Reorder(IMediaPresetIdentifier aAfterOrNull, IEnumerable<Tuple<IMediaPresetIdentifier, IMediaMetadata>> aPresets);
    }
}

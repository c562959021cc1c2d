namespace CyreTro.Os.App
{
    /// <summary>
    /// An entry a room can play: a queue track, a radio preset, an input or a disc track.
    /// </summary>
    public interface IMediaPreset
    {
        uint Index { get; }
        IMediaMetadata Metadata { get; }
        void Play();
        IMediaPresetState CreateState();
        IMediaPresetIdentifier CreateIdentifier();
    }

    /// <summary>
    /// Whether the preset is the one playing, buffering or selected in its room, while not disposed.
    /// </summary>
    public interface IMediaPresetState : System.IDisposable
    {
        IWatchable<bool> Playing { get; }
        IWatchable<bool> Buffering { get; }
        IWatchable<bool> Selected { get; }
    }

    /// <summary>
    /// Names a preset to the playlist writer; only the writer looks inside.
    /// </summary>
    public interface IMediaPresetIdentifier
    {
    }
}

/*
 * Declares how media tags are reached: by numeric id through the indexer, or by property through
 * one group per kind of item, namely audio, container, image, playlist and system. Each group
 * exposes only ITag properties, and some names, such as Title, Type and Artwork, appear in more
 * than one group.
 */
namespace CyreTro.Os.App
{
    /// <summary>
    /// The one set of tags shared by every media datum. The indexer throws KeyNotFoundException for an
    /// unknown id.
    /// </summary>
    public interface ITagManager
    {
        ITag this[uint aId] { get; }
        ITagManagerAudio Audio { get; }
        ITagManagerContainer Container { get; }
        ITagManagerImage Image { get; }
        ITagManagerPlaylist Playlist { get; }
        ITagManagerSystem System { get; }
    }

    /// <summary>
    /// The largest group; tags with an Album prefix sit beside plain ones such as Title, Track and
    /// Disc.
    /// </summary>
    public interface ITagManagerAudio
    {
        ITag Album { get; }
        ITag AlbumArtist { get; }
        ITag AlbumArtworkCodec { get; }
        ITag AlbumArtworkFilename { get; }
        ITag AlbumDiscs { get; }
        ITag AlbumGenre { get; }
        ITag AlbumTitle { get; }
        ITag AlbumYear { get; }
        ITag Artist { get; }
        ITag Artwork { get; }
        ITag Bitdepth { get; }
        ITag Bitrate { get; }
        ITag Bpm { get; }
        ITag Channels { get; }
        ITag Codec { get; }
        ITag Composer { get; }
        ITag Conductor { get; }
        ITag Description { get; }
        ITag Disc { get; }
        ITag Duration { get; }
        ITag Genre { get; }
        ITag Grouping { get; }
        ITag Lyrics { get; }
        ITag Samplerate { get; }
        ITag Title { get; }
        ITag Track { get; }
        ITag Tracks { get; }
        ITag Type { get; }
        ITag Uri { get; }
        ITag Weight { get; }
        ITag Year { get; }
    }

    public interface ITagManagerContainer
    {
        ITag Artwork { get; }
        ITag Title { get; }
    }

    public interface ITagManagerImage
    {
        ITag Codec { get; }
        ITag Height { get; }
        ITag Type { get; }
        ITag Width { get; }
    }

    public interface ITagManagerPlaylist
    {
        ITag Playlist { get; }
        ITag PlaylistTitle { get; }
        ITag PlaylistType { get; }
        ITag Title { get; }
    }

    public interface ITagManagerSystem
    {
        ITag Folder { get; }
        ITag Path { get; }
        ITag Realm { get; }
        ITag Root { get; }
    }
}

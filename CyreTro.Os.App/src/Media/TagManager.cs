/*
 * Builds the whole tag set once, when a TagManager is constructed: the constructor makes five
 * group objects, and each group's constructor calls back into Create for every one of its tags.
 * Ids therefore follow the group order Audio, Container, Image, Playlist, System and then the
 * order of lines within each group, so audio.album is 1, audio.year 31, container.artwork 32,
 * image.codec 34, playlist.playlist 38 and system.root 45. The indexer turns a stored id back into
 * the same tag object, and the groups hand out tags by property.
 */
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Makes every tag once, numbering them from 1 in the order below; saved data refers to tags by
    /// that number, so new tags go at the end of their group's list.
    /// </summary>
    public class TagManager : ITagManager
    {
        /// <summary>
        /// Every tag made, keyed by id; nothing is ever removed, so the keys are always 1 to Count
        /// with no gaps.
        /// </summary>
        private readonly Dictionary<uint, ITag> iTags = new Dictionary<uint, ITag>();

        public TagManager()
        {
            // Group construction order fixes the id ranges: Audio takes 1 to 31, Container 32 to
            // 33, Image 34 to 37, Playlist 38 to 41 and System 42 to 45; swapping two of these
            // lines renumbers every tag from the first moved group on.
            Audio = new TagManagerAudio(this);
            Container = new TagManagerContainer(this);
            Image = new TagManagerImage(this);
            Playlist = new TagManagerPlaylist(this);
            System = new TagManagerSystem(this);
        }

        public ITag this[uint aId]
        {
            // An id outside 1 to 45, such as 0, has no entry, and the dictionary indexer throws
            // KeyNotFoundException.
            get { return iTags[aId]; }
        }

        public ITagManagerAudio Audio { get; private set; }
        public ITagManagerContainer Container { get; private set; }
        public ITagManagerImage Image { get; private set; }
        public ITagManagerPlaylist Playlist { get; private set; }
        public ITagManagerSystem System { get; private set; }

        /// <summary>
        /// Numbers the new tag one past the current count, so the first call gets 1 and the tenth
        /// gets 10; names are not checked, so the same name passed twice yields two tags with
        /// different ids.
        /// </summary>
        internal ITag Create(string aFullName)
        {
            var tag = new Tag((uint)iTags.Count + 1, aFullName);
            iTags.Add(tag.Id, tag);
            return tag;
        }
    }

    internal class TagManagerAudio : ITagManagerAudio
    {
        /// <summary>
        /// Each assignment makes one tag in the order written, so Album gets id 1 and the last,
        /// Year, gets 31.
        /// </summary>
        public TagManagerAudio(TagManager aManager)
        {
            Album = aManager.Create("audio.album");
            AlbumArtist = aManager.Create("audio.albumartist");
            AlbumArtworkCodec = aManager.Create("audio.albumartworkcodec");
            AlbumArtworkFilename = aManager.Create("audio.albumartworkfilename");
            AlbumDiscs = aManager.Create("audio.albumdiscs");
            AlbumGenre = aManager.Create("audio.albumgenre");
            AlbumTitle = aManager.Create("audio.albumtitle");
            AlbumYear = aManager.Create("audio.albumyear");
            Artist = aManager.Create("audio.artist");
            Artwork = aManager.Create("audio.artwork");
            Bitdepth = aManager.Create("audio.bitdepth");
            Bitrate = aManager.Create("audio.bitrate");
            Bpm = aManager.Create("audio.bpm");
            Channels = aManager.Create("audio.channels");
            Codec = aManager.Create("audio.codec");
            Composer = aManager.Create("audio.composer");
            Conductor = aManager.Create("audio.conductor");
            Description = aManager.Create("audio.description");
            Disc = aManager.Create("audio.disc");
            Duration = aManager.Create("audio.duration");
            Genre = aManager.Create("audio.genre");
            Grouping = aManager.Create("audio.grouping");
            Lyrics = aManager.Create("audio.lyrics");
            Samplerate = aManager.Create("audio.samplerate");
            Title = aManager.Create("audio.title");
            Track = aManager.Create("audio.track");
            Tracks = aManager.Create("audio.tracks");
            Type = aManager.Create("audio.type");
            Uri = aManager.Create("audio.uri");
            Weight = aManager.Create("audio.weight");
            Year = aManager.Create("audio.year");
        }

        /// <summary>
        /// Each property is set once in the constructor and keeps the same tag object for the
        /// manager's life.
        /// </summary>
        public ITag Album { get; private set; }
        public ITag AlbumArtist { get; private set; }
        public ITag AlbumArtworkCodec { get; private set; }
        public ITag AlbumArtworkFilename { get; private set; }
        public ITag AlbumDiscs { get; private set; }
        public ITag AlbumGenre { get; private set; }
        public ITag AlbumTitle { get; private set; }
        public ITag AlbumYear { get; private set; }
        public ITag Artist { get; private set; }
        public ITag Artwork { get; private set; }
        public ITag Bitdepth { get; private set; }
        public ITag Bitrate { get; private set; }
        public ITag Bpm { get; private set; }
        public ITag Channels { get; private set; }
        public ITag Codec { get; private set; }
        public ITag Composer { get; private set; }
        public ITag Conductor { get; private set; }
        public ITag Description { get; private set; }
        public ITag Disc { get; private set; }
        public ITag Duration { get; private set; }
        public ITag Genre { get; private set; }
        public ITag Grouping { get; private set; }
        public ITag Lyrics { get; private set; }
        public ITag Samplerate { get; private set; }
        public ITag Title { get; private set; }
        public ITag Track { get; private set; }
        public ITag Tracks { get; private set; }
        public ITag Type { get; private set; }
        public ITag Uri { get; private set; }
        public ITag Weight { get; private set; }
        public ITag Year { get; private set; }
    }

    internal class TagManagerContainer : ITagManagerContainer
    {
        /// <summary>
        /// Runs right after the audio group, so Artwork gets 32 and Title 33.
        /// </summary>
        public TagManagerContainer(TagManager aManager)
        {
            Artwork = aManager.Create("container.artwork");
            Title = aManager.Create("container.title");
        }

        public ITag Artwork { get; private set; }
        public ITag Title { get; private set; }
    }

    internal class TagManagerImage : ITagManagerImage
    {
        /// <summary>
        /// Codec, Height, Type and Width get 34 to 37 in that order.
        /// </summary>
        public TagManagerImage(TagManager aManager)
        {
            Codec = aManager.Create("image.codec");
            Height = aManager.Create("image.height");
            Type = aManager.Create("image.type");
            Width = aManager.Create("image.width");
        }

        public ITag Codec { get; private set; }
        public ITag Height { get; private set; }
        public ITag Type { get; private set; }
        public ITag Width { get; private set; }
    }

    internal class TagManagerPlaylist : ITagManagerPlaylist
    {
        /// <summary>
        /// Playlist, PlaylistTitle, PlaylistType and Title get 38 to 41.
        /// </summary>
        public TagManagerPlaylist(TagManager aManager)
        {
            Playlist = aManager.Create("playlist.playlist");
            PlaylistTitle = aManager.Create("playlist.playlisttitle");
            PlaylistType = aManager.Create("playlist.playlisttype");
            Title = aManager.Create("playlist.title");
        }

        public ITag Playlist { get; private set; }
        public ITag PlaylistTitle { get; private set; }
        public ITag PlaylistType { get; private set; }
        public ITag Title { get; private set; }
    }

    internal class TagManagerSystem : ITagManagerSystem
    {
        /// <summary>
        /// Made last, so Folder gets 42 and Root, the final tag, 45.
        /// </summary>
        public TagManagerSystem(TagManager aManager)
        {
            Folder = aManager.Create("system.folder");
            Path = aManager.Create("system.path");
            Realm = aManager.Create("system.realm");
            Root = aManager.Create("system.root");
        }

        public ITag Folder { get; private set; }
        public ITag Path { get; private set; }
        public ITag Realm { get; private set; }
        public ITag Root { get; private set; }
    }
}

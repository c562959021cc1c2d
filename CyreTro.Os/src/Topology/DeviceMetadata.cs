/*
 * Converts between the string-keyed metadata dictionaries devices use and the app's tag-based
 * metadata. A single table pairs each device key with an audio tag. ToMetadata and ToDatum use it
 * to go from device to app, FromMetadata walks it the other way, and Key maps a listable tag back
 * to its device key. Keys missing from the table are dropped in both directions.
 */
using System.Collections.Generic;
using System.Linq;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The metadata keys devices use, and their conversion to and from the network's tags.
    /// </summary>
    public static class DeviceMetadata
    {
        public const string kTitle = "title";
        public const string kArtist = "artist";
        public const string kAlbum = "album";
        public const string kAlbumArtist = "albumartist";
        public const string kGenre = "genre";
        public const string kComposer = "composer";
        public const string kArtwork = "artwork";
        public const string kUri = "uri";
        public const string kCodec = "codec";
        public const string kDuration = "duration";
        public const string kTrack = "track";
        public const string kYear = "year";
        public const string kSampleRate = "samplerate";
        public const string kBitDepth = "bitdepth";
        public const string kBitRate = "bitrate";
        public const string kDescription = "description";

        /// <summary>
        /// Rebuilt on every call from the given tag manager, so the pairs always hold that
        /// manager's tag instances.
        /// </summary>
        private static KeyValuePair<string, ITag>[] Tags(ITagManager aTagManager)
        {
            var a = aTagManager.Audio;
            return new[]
            {
                Pair(kTitle, a.Title), Pair(kArtist, a.Artist), Pair(kAlbum, a.AlbumTitle), Pair(kAlbumArtist, a.AlbumArtist),
                Pair(kGenre, a.Genre), Pair(kComposer, a.Composer), Pair(kArtwork, a.Artwork), Pair(kUri, a.Uri),
                Pair(kCodec, a.Codec), Pair(kDuration, a.Duration), Pair(kTrack, a.Track), Pair(kYear, a.Year),
                Pair(kSampleRate, a.Samplerate), Pair(kBitDepth, a.Bitdepth), Pair(kBitRate, a.Bitrate), Pair(kDescription, a.Description)
            };
        }

        private static KeyValuePair<string, ITag> Pair(string aKey, ITag aTag)
        {
            return new KeyValuePair<string, ITag>(aKey, aTag);
        }

        /// <summary>
        /// Null for null.
        /// </summary>
        public static MediaMetadata ToMetadata(ITagManager aTagManager, IDictionary<string, string> aMetadata)
        {
            if (aMetadata == null)
            {
                return null;
            }
            var metadata = new MediaMetadata();
            Fill(aTagManager, aMetadata, metadata);
            return metadata;
        }

        public static IDictionary<string, string> FromMetadata(ITagManager aTagManager, IMediaMetadata aMetadata)
        {
            // Only tags that have a value are written; the key of any other tag is left absent.
            var metadata = new Dictionary<string, string>();
            foreach (var pair in Tags(aTagManager))
            {
                var value = aMetadata[pair.Value];
                if (value != null)
                {
                    metadata[pair.Key] = value.Value;
                }
            }
            return metadata;
        }

        /// <summary>
        /// A container gets its title and artwork as container tags, and a type tag for its kind; it is no track,
        /// so it gets no track title, nor an artist unless it is one (an album's is its album artist).
        /// </summary>
        public static IMediaDatum ToDatum(ITagManager aTagManager, DeviceObject aObject)
        {
            // Object types other than the five below leave type null, and the object becomes a
            // plain item.
            ITag type = null;
            switch (aObject.Type)
            {
                case "album": type = aTagManager.Audio.Album; break;
                case "artist": type = aTagManager.Audio.Artist; break;
                case "genre": type = aTagManager.Audio.Genre; break;
                case "composer": type = aTagManager.Audio.Composer; break;
                // A folder's type tag is the container title tag.
                case "folder": type = aTagManager.Container.Title; break;
            }
            var datum = (type == null) ? new MediaDatum(aObject.Id) : new MediaDatum(aObject.Id, type);
            string value;
            // Container title and artwork come from the device's title and artwork keys; for a
            // plain item they stay in the audio tags only.
            if (type != null && aObject.Metadata.TryGetValue(kTitle, out value))
            {
                datum.Add(aTagManager.Container.Title, value);
            }
            if (type != null && aObject.Metadata.TryGetValue(kArtwork, out value))
            {
                datum.Add(aTagManager.Container.Artwork, value);
            }
            // Example: an album object with title, artist, albumartist and genre keeps albumartist
            // and genre as audio tags and drops title and artist. An artist object keeps artist. A
            // plain item keeps every key. Artwork is not filtered, so a container carries it as
            // both container and audio artwork.
            Fill(aTagManager, aObject.Metadata.Where(m => type == null || (m.Key != kTitle && (m.Key != kArtist || type == aTagManager.Audio.Artist))).ToDictionary(m => m.Key, m => m.Value), datum);
            return datum;
        }

        /// <summary>
        /// Copies each table key found in aFrom onto its tag; keys outside the table are ignored,
        /// and aFrom is only read.
        /// </summary>
        private static void Fill(ITagManager aTagManager, IDictionary<string, string> aFrom, MediaMetadata aTo)
        {
            foreach (var pair in Tags(aTagManager))
            {
                string value;
                if (aFrom.TryGetValue(pair.Key, out value))
                {
                    aTo.Add(pair.Value, value);
                }
            }
        }

        /// <summary>
        /// The device key for a tag that can be listed or matched, or null.
        /// </summary>
        public static string Key(ITagManager aTagManager, ITag aTag)
        {
            var a = aTagManager.Audio;
            // Both the album type tag and the album title tag map to the same key.
            if (aTag == a.Album || aTag == a.AlbumTitle) return kAlbum;
            if (aTag == a.Artist) return kArtist;
            if (aTag == a.Genre) return kGenre;
            if (aTag == a.Composer) return kComposer;
            if (aTag == a.Title) return kTitle;
            return null;
        }
    }
}

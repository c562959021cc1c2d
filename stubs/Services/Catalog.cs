// Stand-in for the outside web services: the fictional music catalogue (data/catalog.json) that the
// Qobuz, Tidal, Last.fm and Echo Nest stand-ins serve, each in its own reply shapes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Services
{
    public class Catalog
    {
        public List<GenreData> Genres;
        public List<MoodData> Moods;
        public List<ArtistData> Artists;
        public List<ArtistData> OtherArtists;
        public List<AlbumData> Albums;
        public List<PlaylistData> Playlists;
        public TidalData Tidal;
        public QobuzData Qobuz;

        public static Catalog Load(string aPath)
        {
            JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };
            Catalog catalog = JsonSerializer.Deserialize<Catalog>(File.ReadAllText(aPath), options);
            foreach (AlbumData album in catalog.Albums)
            {
                for (int i = 0; i < album.Tracks.Count; i++)
                {
                    album.Tracks[i].Album = album;
                    album.Tracks[i].Number = i + 1;
                    album.Tracks[i].Id = album.Id * 100 + (uint)i + 1;
                }
            }
            foreach (PlaylistData playlist in catalog.Playlists)
            {
                playlist.Uuid = Key("playlist" + playlist.Id);
                playlist.Updated = playlist.Created;
                playlist.Tracks.ForEach(t => catalog.Track(t));
            }
            return catalog;
        }

        public IEnumerable<TrackData> Tracks
        {
            get { return Albums.SelectMany(a => a.Tracks); }
        }

        public GenreData Genre(uint aId)
        {
            return Genres.First(g => g.Id == aId);
        }

        public ArtistData Artist(uint aId)
        {
            return Artists.First(a => a.Id == aId);
        }

        public AlbumData Album(uint aId)
        {
            return Albums.First(a => a.Id == aId);
        }

        public TrackData Track(uint aId)
        {
            return Tracks.First(t => t.Id == aId);
        }

        public PlaylistData Playlist(uint aId)
        {
            return Playlists.First(p => p.Id == aId);
        }

        /// <summary>
        /// Null when aText is not the id of an item that aFind knows.
        /// </summary>
        public static T Find<T>(Func<uint, T> aFind, string aText) where T : class
        {
            uint id;
            try
            {
                return uint.TryParse(aText, out id) ? aFind(id) : null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// True when every word of aQuery appears in one of aFields (case-insensitive).
        /// </summary>
        public static bool Matches(string aQuery, params string[] aFields)
        {
            string[] words = (aQuery ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string text = string.Join(" ", aFields);
            return words.Length > 0 && words.All(w => text.Contains(w, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A stable uuid-shaped key for aName (Tidal image keys and playlist uuids).
        /// </summary>
        public static string Key(string aName)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(aName))).ToString();
        }

        public static long Epoch(DateTime aDate)
        {
            return new DateTimeOffset(DateTime.SpecifyKind(aDate, DateTimeKind.Utc)).ToUnixTimeSeconds();
        }
    }

    public class GenreData
    {
        public uint Id;
        public string Name;
        public string Slug;
        public string Color;
    }

    public class MoodData
    {
        public string Name;
        public string Path;
        public List<uint> Playlists;
    }

    public class ArtistData
    {
        public uint Id;
        public string Name;
        public uint Genre;
        public string Bio;
    }

    public class AlbumData
    {
        public uint Id;
        public string Title;
        public uint Artist;
        public uint Genre;
        public int Year;
        public string Type;
        public string Label;
        public List<TrackData> Tracks;

        public int Duration
        {
            get { return Tracks.Sum(t => t.Duration); }
        }

        public DateTime Released
        {
            get { return new DateTime(Year, 1 + (int)(Id % 12), 1 + (int)(Id % 27)); }
        }
    }

    public class TrackData
    {
        [JsonIgnore] public uint Id;
        public string Title;
        public int Duration;
        [JsonIgnore] public int Number;
        [JsonIgnore] public AlbumData Album;
    }

    public class PlaylistData
    {
        public uint Id;
        public string Title;
        public string Description;
        public uint Genre;
        public bool User;
        public DateTime Created;
        public List<uint> Tracks;
        [JsonIgnore] public string Uuid;
        [JsonIgnore] public DateTime Updated;
    }

    /// <summary>
    /// Lists of ids by kind: favourites, purchases, browse roots.
    /// </summary>
    public class IdLists
    {
        public string Name;
        public string Path;
        public List<uint> Albums = new List<uint>();
        public List<uint> Artists = new List<uint>();
        public List<uint> Tracks = new List<uint>();
        public List<uint> Playlists = new List<uint>();

        public List<uint> Of(string aKind)
        {
            switch (aKind)
            {
                case "albums": return Albums;
                case "artists": return Artists;
                case "tracks": return Tracks;
                case "playlists": return Playlists;
                default: return null;
            }
        }
    }

    public class TidalData
    {
        public List<IdLists> Featured;
        public List<IdLists> Rising;
        public IdLists Favourites;
        public List<uint> UserPlaylists;
    }

    public class QobuzData
    {
        public Dictionary<string, List<uint>> FeaturedAlbums;
        public Dictionary<string, List<uint>> FeaturedPlaylists;
        public IdLists Favourites;
        public IdLists Purchases;
        public List<uint> UserPlaylists;
    }
}

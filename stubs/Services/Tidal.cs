// Stand-in for the outside Tidal web service (https://api.tidalhifi.com/v1/...): sessions, browse roots
// (featured, rising, genres, moods), artists, albums, playlists, search, favourites, user playlists,
// recommendations and subscription, in the JSON shapes the CyreTro.Tidal client deserializes. Requests carry
// sessionId (logged in) or token (the application token); both follow the token rule of Program.cs.
// An unknown session gives 404 on sessions/{id} (the client then logs in again) and 401 elsewhere.
// Lists carry an ETag and answer 304 to a matching If-None-Match; playlist changes check it (412).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Services
{
    public class Tidal
    {
        private const string kUserId = "1001";
        private static readonly string[] kKinds = { "albums", "artists", "tracks", "playlists" };
        private readonly Catalog iCatalog;
        private readonly TidalData iData;
        private readonly Dictionary<string, List<KeyValuePair<uint, DateTime>>> iFavourites = new Dictionary<string, List<KeyValuePair<uint, DateTime>>>();

        public Tidal(Catalog aCatalog)
        {
            iCatalog = aCatalog;
            iData = aCatalog.Tidal;
            foreach (string kind in kKinds)
            {
                // Favourites here start from the data with made-up dates, one day apart and
                // counting back from the first of January 2020, in list order. The real service
                // reports when each item was actually added.
                iFavourites[kind] = iData.Favourites.Of(kind).Select((id, i) => new KeyValuePair<uint, DateTime>(id, new DateTime(2020, 1, 1).AddDays(-i))).ToList();
            }
        }

        public Reply Handle(Request aRequest)
        {
            string[] p = aRequest.Segments.Skip(1).ToArray();
            if (aRequest.Segments.Length < 2 || aRequest.Segments[0] != "v1")
            {
                return Error(404, 2001, "Resource not found");
            }
            if (p[0] == "sessions" && p.Length == 2)
            {
                if (!Request.Accepted(p[1])) return Error(404, 2001, "Session not found");
                // This stub always reports the fixed user id 1001, and it takes the country code
                // from the query, defaulting to GB. The real service reports the user and country
                // of the account behind the session.
                return Reply.Json(new JsonObject { ["sessionId"] = p[1], ["userId"] = uint.Parse(kUserId), ["countryCode"] = aRequest.Q("countryCode") ?? "GB" });
            }
            string session = aRequest.Q("sessionId");
            if (session != null ? !Request.Accepted(session) : !Request.Accepted(aRequest.Q("token")))
            {
                return session != null ? Error(401, 11003, "The session has expired") : Error(401, 4005, "Missing or invalid token");
            }
            bool write = aRequest.Method != "GET";
            if ((p[0] == "users" || (p[0] == "playlists" && write)) && session == null)
            {
                return Error(401, 6001, "User does not have a valid session");
            }
            switch (p[0])
            {
                case "users":
                    return p.Length >= 3 && p[1] == kUserId ? User(aRequest, p) : Error(404, 2001, "User not found");
                case "playlists":
                    return Playlist(aRequest, p);
                case "artists":
                    ArtistData artist = Catalog.Find(iCatalog.Artist, p.ElementAtOrDefault(1));
                    if (artist == null) return Error(404, 2001, "Artist not found");
                    if (p.Length == 2) return Tagged(aRequest, ArtistJson(artist));
                    if (p.Length == 3 && p[2] == "albums") return Page(aRequest, ArtistAlbums(artist, aRequest.Q("filter") ?? "ALL"), AlbumJson);
                    break;
                case "albums":
                    AlbumData album = Catalog.Find(iCatalog.Album, p.ElementAtOrDefault(1));
                    if (album == null) return Error(404, 2001, "Album not found");
                    if (p.Length == 2) return Tagged(aRequest, AlbumJson(album));
                    if (p.Length == 3 && p[2] == "tracks") return Page(aRequest, album.Tracks, TrackJson);
                    break;
                case "search":
                    if (p.Length == 2) return List(aRequest, p[1], Search(aRequest.Q("query"), p[1]));
                    break;
                default:
                    List<IdLists> roots = Roots(p[0]);
                    if (roots == null) break;
                    if (p.Length == 1)
                    {
                        JsonArray array = new JsonArray(roots.Select(r => (JsonNode)RootJson(p[0], r)).ToArray());
                        return Reply.Tagged(aRequest, array, array.ToJsonString());
                    }
                    IdLists root = roots.FirstOrDefault(r => r.Path == p[1]);
                    if (root != null && p.Length == 3 && root.Of(p[2]) != null) return List(aRequest, p[2], root.Of(p[2]));
                    break;
            }
            return Error(404, 2001, "Resource not found");
        }

        private Reply User(Request aRequest, string[] aPath)
        {
            string kind = aPath.ElementAtOrDefault(3);
            switch (aPath[2])
            {
                case "subscription":
                    // The subscription here is always ACTIVE, HIFI and LOSSLESS with premium
                    // access, whatever the session. The real service reports the account's own
                    // subscription.
                    return Reply.Json(new JsonObject
                    {
                        ["status"] = "ACTIVE",
                        ["subscription"] = new JsonObject { ["type"] = "HIFI", ["offlineGracePeriod"] = 30 },
                        ["highestSoundQuality"] = "LOSSLESS",
                        ["premiumAccess"] = true
                    });
                case "playlists":
                    if (aRequest.Method == "POST")
                    {
                        PlaylistData created = new PlaylistData
                        {
                            Id = iCatalog.Playlists.Max(x => x.Id) + 1,
                            Uuid = Guid.NewGuid().ToString(),
                            Title = aRequest.Q("title") ?? "New playlist",
                            Description = aRequest.Q("description") ?? string.Empty,
                            User = true,
                            Created = DateTime.UtcNow,
                            Updated = DateTime.UtcNow,
                            Tracks = new List<uint>()
                        };
                        iCatalog.Playlists.Add(created);
                        iData.UserPlaylists.Insert(0, created.Id);
                        Reply reply = Tagged(aRequest, PlaylistJson(created));
                        reply.Status = 201;
                        return reply;
                    }
                    return Page(aRequest, iData.UserPlaylists.Select(iCatalog.Playlist).ToList(), PlaylistJson);
                case "favorites":
                    List<KeyValuePair<uint, DateTime>> favourites;
                    if (kind == null || !iFavourites.TryGetValue(kind, out favourites)) break;
                    if (aRequest.Method == "GET" && aPath.Length == 4)
                    {
                        return Page(aRequest, favourites, f => new JsonObject { ["created"] = Date(f.Value), ["item"] = ItemJson(kind, f.Key) });
                    }
                    string name = kind == "playlists" ? "uuid" : kind.TrimEnd('s') + "Id";
                    uint? id = Id(kind, aRequest.Method == "POST" && aPath.Length == 4 ? aRequest.Q(name) : aRequest.Method == "DELETE" && aPath.Length == 5 ? aPath[4] : null);
                    if (id == null) return Error(400, 1002, "Missing or unknown " + name);
                    favourites.RemoveAll(f => f.Key == id.Value);
                    if (aRequest.Method == "POST") favourites.Insert(0, new KeyValuePair<uint, DateTime>(id.Value, DateTime.UtcNow));
                    return new Reply { Status = 200 };
                case "recommendations":
                    if (kind == null || kind == "playlists" || !iFavourites.ContainsKey(kind)) break;
                    HashSet<uint> genres = new HashSet<uint>(iFavourites.SelectMany(f => f.Value.Select(v => Genre(f.Key, v.Key))));
                    List<uint> liked = iFavourites[kind].Select(f => f.Key).ToList();
                    return List(aRequest, kind, All(kind).Where(i => genres.Contains(Genre(kind, i)) && !liked.Contains(i)).ToList());
            }
            return Error(404, 2001, "Resource not found");
        }

        private Reply Playlist(Request aRequest, string[] aPath)
        {
            PlaylistData playlist = iCatalog.Playlists.FirstOrDefault(x => x.Uuid == aPath.ElementAtOrDefault(1) && (!x.User || iData.UserPlaylists.Contains(x.Id)));
            if (playlist == null) return Error(404, 2001, "Playlist not found");
            bool tracks = aPath.Length == 3 && aPath[2] == "tracks";
            if (aPath.Length > 3 || (aPath.Length == 3 && !tracks)) return Error(404, 2001, "Resource not found");
            if (aRequest.Method == "GET")
            {
                return tracks ? Page(aRequest, playlist.Tracks.Select(iCatalog.Track).ToList(), TrackJson) : Tagged(aRequest, PlaylistJson(playlist), playlist);
            }
            if (!iData.UserPlaylists.Contains(playlist.Id)) return Error(403, 3, "Playlist is not editable");
            string match = aRequest.Header("If-None-Match");
            if (match != null && match != Reply.ETag(PlaylistJson(playlist).ToJsonString() + PlaylistTag(playlist))) return Error(412, 3, "Playlist has been modified");
            if (aRequest.Method == "DELETE" && !tracks)
            {
                iData.UserPlaylists.Remove(playlist.Id);
                iFavourites["playlists"].RemoveAll(f => f.Key == playlist.Id);
                return new Reply { Status = 204 };
            }
            if (aRequest.Method != "POST") return Error(405, 1, "Method not allowed");
            if (tracks)
            {
                List<uint> ids = new List<uint>();
                foreach (string text in (aRequest.Q("trackIds") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (Catalog.Find(iCatalog.Track, text) == null) return Error(400, 1002, "Unknown track " + text);
                    ids.Add(uint.Parse(text));
                }
                int index = aRequest.Int("toIndex", playlist.Tracks.Count);
                if (index > playlist.Tracks.Count) return Error(400, 1002, "toIndex out of range");
                playlist.Tracks.InsertRange(index, ids);
            }
            else
            {
                playlist.Title = aRequest.Q("title") ?? playlist.Title;
                playlist.Description = aRequest.Q("description") ?? playlist.Description;
            }
            playlist.Updated = DateTime.UtcNow;
            return new Reply { Status = 200 }.With("ETag", Reply.ETag(PlaylistJson(playlist).ToJsonString() + PlaylistTag(playlist)));
        }

        #region Lists

        private List<IdLists> Roots(string aType)
        {
            switch (aType)
            {
                case "featured": return iData.Featured;
                case "rising": return iData.Rising;
                case "moods": return iCatalog.Moods.Select(m => new IdLists { Name = m.Name, Path = m.Path, Playlists = m.Playlists }).ToList();
                case "genres":
                    return iCatalog.Genres.Select(g => new IdLists
                    {
                        Name = g.Name,
                        Path = g.Slug,
                        Albums = iCatalog.Albums.Where(a => a.Genre == g.Id).Select(a => a.Id).ToList(),
                        Artists = iCatalog.Artists.Where(a => a.Genre == g.Id).Select(a => a.Id).ToList(),
                        Tracks = iCatalog.Tracks.Where(t => t.Album.Genre == g.Id).Select(t => t.Id).ToList(),
                        Playlists = iCatalog.Playlists.Where(x => !x.User && x.Genre == g.Id).Select(x => x.Id).ToList()
                    }).ToList();
                default: return null;
            }
        }

        private List<uint> Search(string aQuery, string aKind)
        {
            switch (aKind)
            {
                case "albums": return iCatalog.Albums.Where(a => Catalog.Matches(aQuery, a.Title, iCatalog.Artist(a.Artist).Name)).Select(a => a.Id).ToList();
                case "artists": return iCatalog.Artists.Where(a => Catalog.Matches(aQuery, a.Name)).Select(a => a.Id).ToList();
                case "tracks": return iCatalog.Tracks.Where(t => Catalog.Matches(aQuery, t.Title, t.Album.Title, iCatalog.Artist(t.Album.Artist).Name)).Select(t => t.Id).ToList();
                case "playlists": return iCatalog.Playlists.Where(x => !x.User && Catalog.Matches(aQuery, x.Title, x.Description)).Select(x => x.Id).ToList();
                default: return null;
            }
        }

        private List<AlbumData> ArtistAlbums(ArtistData aArtist, string aFilter)
        {
            return iCatalog.Albums.Where(a => a.Artist == aArtist.Id && (aFilter == "ALL" || (aFilter == "ALBUMS" && a.Type == "ALBUM") ||
                                                                          (aFilter == "EPSANDSINGLES" && (a.Type == "EP" || a.Type == "SINGLE")) ||
                                                                          (aFilter == "COMPILATIONS" && a.Type == "COMPILATION"))).ToList();
        }

        private IEnumerable<uint> All(string aKind)
        {
            switch (aKind)
            {
                case "albums": return iCatalog.Albums.Select(a => a.Id);
                case "artists": return iCatalog.Artists.Select(a => a.Id);
                default: return iCatalog.Tracks.Select(t => t.Id);
            }
        }

        private uint Genre(string aKind, uint aId)
        {
            switch (aKind)
            {
                case "albums": return iCatalog.Album(aId).Genre;
                case "artists": return iCatalog.Artist(aId).Genre;
                case "tracks": return iCatalog.Track(aId).Album.Genre;
                default: return iCatalog.Playlist(aId).Genre;
            }
        }

        /// <summary>
        /// The catalogue id named by aText for aKind (a playlist by its uuid), or null.
        /// </summary>
        private uint? Id(string aKind, string aText)
        {
            if (aKind == "playlists") return iCatalog.Playlists.FirstOrDefault(x => x.Uuid == aText && (!x.User || iData.UserPlaylists.Contains(x.Id)))?.Id;
            bool known = aKind == "albums" ? Catalog.Find(iCatalog.Album, aText) != null
                       : aKind == "artists" ? Catalog.Find(iCatalog.Artist, aText) != null
                       : Catalog.Find(iCatalog.Track, aText) != null;
            return known ? uint.Parse(aText) : (uint?)null;
        }

        private JsonObject ItemJson(string aKind, uint aId)
        {
            switch (aKind)
            {
                case "albums": return AlbumJson(iCatalog.Album(aId));
                case "artists": return ArtistJson(iCatalog.Artist(aId));
                case "tracks": return TrackJson(iCatalog.Track(aId));
                default: return PlaylistJson(iCatalog.Playlist(aId));
            }
        }

        private Reply List(Request aRequest, string aKind, List<uint> aIds)
        {
            return aIds == null ? Error(404, 2001, "Resource not found") : Page(aRequest, aIds, id => ItemJson(aKind, id));
        }

        private static Reply Page<T>(Request aRequest, List<T> aAll, Func<T, JsonObject> aJson)
        {
            JsonObject page = new JsonObject
            {
                ["limit"] = aRequest.Int("limit", 50),
                ["offset"] = aRequest.Int("offset", 0),
                ["totalNumberOfItems"] = aAll.Count,
                ["items"] = aRequest.Items(aAll, aJson)
            };
            return Reply.Tagged(aRequest, page, aRequest.Tag.ToString());
        }

        private static Reply Tagged(Request aRequest, JsonObject aObject, PlaylistData aPlaylist = null)
        {
            return Reply.Tagged(aRequest, aObject, aObject.ToJsonString() + (aPlaylist == null ? string.Empty : PlaylistTag(aPlaylist)));
        }

        private static string PlaylistTag(PlaylistData aPlaylist)
        {
            return string.Join(",", aPlaylist.Tracks);
        }

        private static Reply Error(int aStatus, int aSubStatus, string aMessage)
        {
            return Reply.Json(new JsonObject { ["status"] = aStatus, ["subStatus"] = aSubStatus, ["userMessage"] = aMessage }, aStatus);
        }

        #endregion

        #region Shapes

        private static string Date(DateTime aDate)
        {
            return aDate.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'");
        }

        private static JsonObject RootJson(string aType, IdLists aRoot)
        {
            return new JsonObject
            {
                ["name"] = aRoot.Name,
                ["path"] = aRoot.Path,
                ["image"] = Catalog.Key(aType + "/" + aRoot.Path),
                ["hasPlaylists"] = aRoot.Playlists.Count > 0,
                ["hasArtists"] = aRoot.Artists.Count > 0,
                ["hasAlbums"] = aRoot.Albums.Count > 0,
                ["hasTracks"] = aRoot.Tracks.Count > 0
            };
        }

        private JsonObject ArtistJson(ArtistData aArtist)
        {
            return new JsonObject
            {
                ["id"] = aArtist.Id,
                ["name"] = aArtist.Name,
                ["url"] = "http://www.tidal.com/artist/" + aArtist.Id,
                ["picture"] = Catalog.Key("artist" + aArtist.Id),
                ["images"] = new JsonArray(new JsonObject { ["main"] = Catalog.Key("artist" + aArtist.Id) })
            };
        }

        private JsonObject LabelJson(AlbumData aAlbum)
        {
            uint id = (uint)iCatalog.Albums.Select(a => a.Label).Distinct().ToList().IndexOf(aAlbum.Label) + 1;
            return new JsonObject { ["id"] = id, ["name"] = aAlbum.Label, ["subLabelId"] = id, ["subLabelName"] = aAlbum.Label, ["providerId"] = 1, ["providerName"] = "Stand-in Distribution" };
        }

        private JsonObject AlbumJson(AlbumData aAlbum)
        {
            ArtistData artist = iCatalog.Artist(aAlbum.Artist);
            string released = aAlbum.Released.ToString("yyyy'-'MM'-'dd");
            return new JsonObject
            {
                ["id"] = aAlbum.Id,
                ["title"] = aAlbum.Title,
                ["duration"] = aAlbum.Duration,
                ["numberOfTracks"] = aAlbum.Tracks.Count,
                ["numberOfVolumes"] = 1,
                ["releaseDate"] = released,
                ["copyright"] = "(P) " + aAlbum.Year + " " + aAlbum.Label,
                ["type"] = aAlbum.Type,
                ["url"] = "http://www.tidal.com/album/" + aAlbum.Id,
                ["salesStartDate"] = released,
                ["salesReady"] = true,
                ["albumOnly"] = false,
                ["trackOnly"] = false,
                ["priceCode"] = "AA",
                ["releaseYear"] = aAlbum.Year.ToString(),
                ["cover"] = Catalog.Key("album" + aAlbum.Id),
                ["albumCover"] = Catalog.Key("album" + aAlbum.Id),
                ["partialNumberOfTracks"] = 0,
                ["genre"] = iCatalog.Genre(aAlbum.Genre).Name,
                ["streamReady"] = true,
                ["streamStartDate"] = released,
                ["allowStreaming"] = true,
                ["premiumStreamingOnly"] = false,
                ["artist"] = new JsonObject { ["id"] = artist.Id, ["name"] = artist.Name },
                ["recordLabel"] = LabelJson(aAlbum)
            };
        }

        private JsonObject TrackJson(TrackData aTrack)
        {
            AlbumData album = aTrack.Album;
            ArtistData artist = iCatalog.Artist(album.Artist);
            string released = album.Released.ToString("yyyy'-'MM'-'dd");
            // Popularity here is the track id modulo 100, so track 1234 gives 34. The real service
            // reports its own popularity figure.
            return new JsonObject
            {
                ["id"] = aTrack.Id,
                ["title"] = aTrack.Title,
                ["duration"] = aTrack.Duration,
                ["trackNumber"] = aTrack.Number,
                ["volumeNumber"] = 1,
                ["version"] = null,
                ["popularity"] = aTrack.Id % 100,
                ["copyright"] = "(P) " + album.Year + " " + album.Label,
                ["description"] = null,
                ["url"] = "http://www.tidal.com/track/" + aTrack.Id,
                ["salesStartDate"] = released,
                ["salesReady"] = true,
                ["albumOnly"] = false,
                ["priceCode"] = "AA",
                ["streamReady"] = true,
                ["streamStartDate"] = released,
                ["allowStreaming"] = true,
                ["premiumStreamingOnly"] = false,
                ["artist"] = new JsonObject { ["id"] = artist.Id, ["name"] = artist.Name },
                ["album"] = new JsonObject { ["id"] = album.Id, ["title"] = album.Title, ["cover"] = Catalog.Key("album" + album.Id) },
                ["recordLabel"] = LabelJson(album)
            };
        }

        private JsonObject PlaylistJson(PlaylistData aPlaylist)
        {
            List<TrackData> tracks = aPlaylist.Tracks.Select(iCatalog.Track).ToList();
            return new JsonObject
            {
                ["id"] = aPlaylist.Id,
                ["uuid"] = aPlaylist.Uuid,
                ["title"] = aPlaylist.Title,
                ["description"] = aPlaylist.Description,
                ["numberOfTracks"] = tracks.Count,
                ["duration"] = tracks.Sum(t => t.Duration),
                ["lastUpdated"] = aPlaylist.Updated.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffff'Z'"),
                ["created"] = Date(aPlaylist.Created),
                ["type"] = aPlaylist.User ? "USER" : "EDITORIAL",
                ["isPublicPlaylist"] = !aPlaylist.User,
                ["url"] = "http://www.tidal.com/playlist/" + aPlaylist.Uuid,
                ["image"] = Catalog.Key("playlist-image" + aPlaylist.Id),
                ["creator"] = new JsonObject { ["id"] = aPlaylist.User ? uint.Parse(kUserId) : 0 }
            };
        }

        #endregion
    }
}

// Stand-in for the outside Qobuz web service (https://www.qobuz.com/api.json/0.2/...): featured lists,
// albums, artists, playlists, search, favourites, user playlists and purchases, in the JSON shapes the
// CyreTro.Qobuz client deserializes. Every request needs app_id (400 without); user_auth_token follows the token
// rule of Program.cs, and the user routes (favorite/*, playlist/getUserPlaylists, purchase/*) need one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Services
{
    /// <summary>
    /// Routes api.json/0.2 requests of the Qobuz API to catalogue lookups and returns the JSON
    /// shapes built in the Shapes region, paging every list with the request's offset and limit.
    /// The checks run in order: route shape (404), then app_id (400), then the token (401). The
    /// token must be accepted whenever one is sent or the route is a user route. Catalogue ids
    /// double as Qobuz ids.
    /// </summary>
    public class Qobuz
    {
        private const uint kUserId = 2001;
        private readonly Catalog iCatalog;
        private readonly QobuzData iData;
        private readonly List<string> iLabels;

        public Qobuz(Catalog aCatalog)
        {
            iCatalog = aCatalog;
            iData = aCatalog.Qobuz;
            iLabels = aCatalog.Albums.Select(a => a.Label).Distinct().ToList();
        }

        public Reply Handle(Request aRequest)
        {
            string[] s = aRequest.Segments;
            if (s.Length != 4 || s[0] != "api.json" || s[1] != "0.2")
            {
                return Error(404, "Unknown route");
            }
            string route = s[2] + "/" + s[3];
            if (string.IsNullOrEmpty(aRequest.Q("app_id")))
            {
                return Error(400, "Invalid or missing app_id parameter");
            }
            string token = aRequest.Q("user_auth_token");
            bool user = s[2] == "favorite" || s[2] == "purchase" || route == "playlist/getUserPlaylists";
            if ((token != null || user) && !Request.Accepted(token))
            {
                return Error(401, "User authentication is required.");
            }

            JsonObject reply;
            List<uint> ids;
            switch (route)
            {
                case "album/getFeatured":
                    if (!iData.FeaturedAlbums.TryGetValue(aRequest.Q("type") ?? string.Empty, out ids)) return Error(400, "Invalid argument: type");
                    reply = new JsonObject { ["albums"] = Page(aRequest, ids.Select(iCatalog.Album).ToList(), AlbumJson) };
                    break;
                case "playlist/getFeatured":
                    if (!iData.FeaturedPlaylists.TryGetValue(aRequest.Q("type") ?? string.Empty, out ids)) return Error(400, "Invalid argument: type");
                    reply = new JsonObject { ["playlists"] = Page(aRequest, ids.Select(iCatalog.Playlist).ToList(), PlaylistJson) };
                    break;
                case "album/get":
                    AlbumData album = Catalog.Find(iCatalog.Album, aRequest.Q("album_id"));
                    if (album == null) return Error(404, "Album not found");
                    reply = AlbumJson(album);
                    reply["tracks"] = Page(aRequest, album.Tracks, TrackJson);
                    break;
                case "artist/get":
                    ArtistData artist = Catalog.Find(iCatalog.Artist, aRequest.Q("artist_id"));
                    if (artist == null) return Error(404, "Artist not found");
                    reply = ArtistJson(artist);
                    if ((aRequest.Q("extra") ?? string.Empty).Contains("albums"))
                    {
                        reply["albums"] = Page(aRequest, iCatalog.Albums.Where(a => a.Artist == artist.Id).ToList(), AlbumJson);
                    }
                    break;
                case "playlist/get":
                    PlaylistData playlist = Catalog.Find(iCatalog.Playlist, aRequest.Q("playlist_id"));
                    if (playlist == null) return Error(404, "Playlist not found");
                    reply = PlaylistJson(playlist);
                    if ((aRequest.Q("extra") ?? string.Empty).Contains("tracks"))
                    {
                        reply["tracks"] = Page(aRequest, playlist.Tracks.Select(iCatalog.Track).ToList(), TrackJson);
                    }
                    break;
                // Search here keeps an item only when every word of the query appears somewhere in
                // its fields, ignoring case, and never returns user playlists; the real service
                // ranks its results by relevance instead.
                case "catalog/search":
                    string query = aRequest.Q("query");
                    reply = new JsonObject { ["query"] = query };
                    AddLists(aRequest, reply, aRequest.Q("type"),
                             iCatalog.Albums.Where(a => Catalog.Matches(query, a.Title, iCatalog.Artist(a.Artist).Name)),
                             iCatalog.Artists.Where(a => Catalog.Matches(query, a.Name)),
                             iCatalog.Tracks.Where(t => Catalog.Matches(query, t.Title, t.Album.Title, iCatalog.Artist(t.Album.Artist).Name)),
                             iCatalog.Playlists.Where(p => !p.User && Catalog.Matches(query, p.Title, p.Description)));
                    break;
                case "favorite/getUserFavorites":
                    reply = new JsonObject();
                    AddLists(aRequest, reply, aRequest.Q("type"), iData.Favourites.Albums.Select(iCatalog.Album), iData.Favourites.Artists.Select(iCatalog.Artist),
                             iData.Favourites.Tracks.Select(iCatalog.Track), null);
                    break;
                // Favourites change only the shared in-memory lists, the same for every token, and
                // last until the process ends; the real service keeps them per user. A known id is
                // moved to the front on create and removed on delete.
                case "favorite/create":
                case "favorite/delete":
                    return Favourite(aRequest, s[3] == "create");
                case "playlist/getUserPlaylists":
                    reply = new JsonObject
                    {
                        ["user"] = new JsonObject { ["id"] = kUserId, ["login"] = "stand-in user" },
                        ["playlists"] = Page(aRequest, iData.UserPlaylists.Select(iCatalog.Playlist).ToList(), PlaylistJson)
                    };
                    break;
                case "purchase/getUserPurchases":
                    reply = new JsonObject();
                    AddLists(aRequest, reply, null, iData.Purchases.Albums.Select(iCatalog.Album), null, iData.Purchases.Tracks.Select(iCatalog.Track), null);
                    break;
                // Routes not listed here get 404, although the real API has many more methods.
                default:
                    return Error(404, "Unknown method " + route);
            }
            return Reply.Tagged(aRequest, reply, aRequest.Tag.ToString());
        }

        /// <summary>
        /// Adds the paged lists named by aType ("albums", ...), or all given ones when aType is null.
        /// </summary>
        private void AddLists(Request aRequest, JsonObject aReply, string aType, IEnumerable<AlbumData> aAlbums, IEnumerable<ArtistData> aArtists,
                              IEnumerable<TrackData> aTracks, IEnumerable<PlaylistData> aPlaylists)
        {
            if (aAlbums != null && (aType == null || aType == "albums")) aReply["albums"] = Page(aRequest, aAlbums.ToList(), AlbumJson);
            if (aArtists != null && (aType == null || aType == "artists")) aReply["artists"] = Page(aRequest, aArtists.ToList(), ArtistJson);
            if (aTracks != null && (aType == null || aType == "tracks")) aReply["tracks"] = Page(aRequest, aTracks.ToList(), TrackJson);
            if (aPlaylists != null && (aType == null || aType == "playlists")) aReply["playlists"] = Page(aRequest, aPlaylists.ToList(), PlaylistJson);
        }

        private Reply Favourite(Request aRequest, bool aAdd)
        {
            bool any = false;
            foreach (string kind in new[] { "album", "artist", "track" })
            {
                List<uint> favourites = iData.Favourites.Of(kind + "s");
                foreach (string text in (aRequest.Q(kind + "_ids") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    bool known = kind == "album" ? Catalog.Find(iCatalog.Album, text) != null
                               : kind == "artist" ? Catalog.Find(iCatalog.Artist, text) != null
                               : Catalog.Find(iCatalog.Track, text) != null;
                    if (!known) return Error(400, "Invalid argument: " + kind + "_ids");
                    uint id = uint.Parse(text);
                    favourites.Remove(id);
                    if (aAdd) favourites.Insert(0, id);
                    any = true;
                }
            }
            return any ? Reply.Json(new JsonObject { ["status"] = "success" }) : Error(400, "Missing parameter: album_ids, artist_ids or track_ids");
        }

        private static JsonObject Page<T>(Request aRequest, List<T> aAll, Func<T, JsonObject> aJson)
        {
            return new JsonObject
            {
                ["offset"] = aRequest.Int("offset", 0),
                ["limit"] = aRequest.Int("limit", 50),
                ["total"] = aAll.Count,
                ["items"] = aRequest.Items(aAll, aJson)
            };
        }

        private static Reply Error(int aCode, string aMessage)
        {
            return Reply.Json(new JsonObject { ["status"] = "error", ["code"] = aCode, ["message"] = aMessage }, aCode);
        }

        #region Shapes

        private static string Slug(string aText)
        {
            return new string(aText.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '-').ToArray());
        }

        private static JsonObject Images(string aKind, uint aId)
        {
            JsonObject images = new JsonObject();
            foreach (KeyValuePair<string, int> size in new Dictionary<string, int> { { "thumbnail", 50 }, { "small", 230 }, { "medium", 300 }, { "large", 600 }, { "extralarge", 800 }, { "mega", 1200 } })
            {
                images[size.Key] = Image(aKind, aId, size.Value);
            }
            images["back"] = null;
            return images;
        }

        private static string Image(string aKind, uint aId, int aSize)
        {
            return "http://static.qobuz.com/images/" + aKind + "/" + aId + "_" + aSize + ".jpg";
        }

        private JsonObject ArtistJson(ArtistData aArtist)
        {
            int albums = iCatalog.Albums.Count(a => a.Artist == aArtist.Id);
            return new JsonObject
            {
                ["id"] = aArtist.Id,
                ["name"] = aArtist.Name,
                ["slug"] = Slug(aArtist.Name),
                ["albums_count"] = albums,
                ["albums_as_primary_artist_count"] = albums,
                ["albums_as_primary_composer_count"] = iCatalog.Genre(aArtist.Genre).Slug == "classical" ? albums : 0,
                ["image"] = Images("artists", aArtist.Id)
            };
        }

        /// <summary>
        /// Most album fields are fixed here rather than set per album: every flag is true,
        /// media_count is 1, the composer is the artist, and popularity comes from the id, so album
        /// 37 gives 0.7.
        /// </summary>
        private JsonObject AlbumJson(AlbumData aAlbum)
        {
            ArtistData artist = iCatalog.Artist(aAlbum.Artist);
            GenreData genre = iCatalog.Genre(aAlbum.Genre);
            long released = Catalog.Epoch(aAlbum.Released);
            string path = "/album/" + Slug(aAlbum.Title) + "/" + aAlbum.Id;
            return new JsonObject
            {
                ["id"] = aAlbum.Id.ToString(),
                ["qobuz_id"] = aAlbum.Id,
                ["title"] = aAlbum.Title,
                ["description"] = aAlbum.Title + " by " + artist.Name + ".",
                ["duration"] = aAlbum.Duration,
                ["tracks_count"] = aAlbum.Tracks.Count,
                ["media_count"] = 1,
                ["released_at"] = released,
                ["popularity"] = (aAlbum.Id % 10) / 10.0,
                ["purchasable"] = true,
                ["previewable"] = true,
                ["sampleable"] = true,
                ["downloadable"] = true,
                ["displayable"] = true,
                ["streamable"] = true,
                ["purchasable_at"] = released,
                ["streamable_at"] = released,
                ["copyright"] = "(P) " + aAlbum.Year + " " + aAlbum.Label,
                ["slug"] = Slug(aAlbum.Title),
                ["url"] = "http://www.qobuz.com" + path,
                ["product_url"] = path,
                ["relative_url"] = path,
                ["genre"] = new JsonObject { ["id"] = genre.Id, ["color"] = genre.Color, ["name"] = genre.Name, ["slug"] = genre.Slug },
                ["image"] = Images("covers", aAlbum.Id),
                ["label"] = new JsonObject
                {
                    ["id"] = iLabels.IndexOf(aAlbum.Label) + 1,
                    ["supplier_id"] = 1,
                    ["albums_count"] = iCatalog.Albums.Count(a => a.Label == aAlbum.Label),
                    ["name"] = aAlbum.Label,
                    ["slug"] = Slug(aAlbum.Label)
                },
                ["artist"] = ArtistJson(artist),
                ["composer"] = ArtistJson(artist)
            };
        }

        private JsonObject TrackJson(TrackData aTrack)
        {
            ArtistData artist = iCatalog.Artist(aTrack.Album.Artist);
            long released = Catalog.Epoch(aTrack.Album.Released);
            return new JsonObject
            {
                ["id"] = aTrack.Id,
                ["title"] = aTrack.Title,
                ["duration"] = aTrack.Duration,
                ["track_number"] = aTrack.Number,
                ["media_number"] = 1,
                ["version"] = null,
                ["copyright"] = "(P) " + aTrack.Album.Year + " " + aTrack.Album.Label,
                ["performers"] = artist.Name + ", MainArtist",
                ["purchasable"] = true,
                ["previewable"] = true,
                ["sampleable"] = true,
                ["downloadable"] = true,
                ["displayable"] = true,
                ["purchasable_at"] = released,
                ["streamable"] = true,
                ["streamable_at"] = released,
                ["performer"] = ArtistJson(artist),
                ["composer"] = ArtistJson(artist),
                ["album"] = AlbumJson(aTrack.Album)
            };
        }

        /// <summary>
        /// Owner and users_count are made up: a public playlist claims 100 plus its id in users, so
        /// playlist 5 gives 105, and its covers are the first four distinct albums of its tracks.
        /// </summary>
        private JsonObject PlaylistJson(PlaylistData aPlaylist)
        {
            List<TrackData> tracks = aPlaylist.Tracks.Select(iCatalog.Track).ToList();
            List<uint> covers = tracks.Select(t => t.Album.Id).Distinct().Take(4).ToList();
            return new JsonObject
            {
                ["id"] = aPlaylist.Id,
                ["name"] = aPlaylist.Title,
                ["description"] = aPlaylist.Description,
                ["duration"] = tracks.Sum(t => t.Duration),
                ["tracks_count"] = tracks.Count,
                ["users_count"] = aPlaylist.User ? 1 : 100 + aPlaylist.Id,
                ["created_at"] = Catalog.Epoch(aPlaylist.Created),
                ["updated_at"] = Catalog.Epoch(aPlaylist.Updated),
                ["is_public"] = !aPlaylist.User,
                ["owner"] = aPlaylist.User ? new JsonObject { ["id"] = kUserId, ["name"] = "stand-in user" } : new JsonObject { ["id"] = 1, ["name"] = "Qobuz" },
                ["images"] = new JsonArray(covers.Select(c => (JsonNode)Image("covers", c, 50)).ToArray()),
                ["images150"] = new JsonArray(covers.Select(c => (JsonNode)Image("covers", c, 230)).ToArray()),
                ["images300"] = new JsonArray(covers.Select(c => (JsonNode)Image("covers", c, 600)).ToArray())
            };
        }

        #endregion
    }
}

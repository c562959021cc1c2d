// Stand-in for the outside TuneIn OPML web service (https://opml.radiotime.com/...ashx, render=json):
// browse (home, categories, genres, schedules, topics, presets), describe, search, account check and
// preset folders, from data/tunein.json, in the {head, body} shapes the CyreTro.TuneIn client deserializes.
// partnerId follows the token rule of Program.cs (HTTP 401 otherwise); preset changes need the
// username and a password that follows the same rule. Presets are kept per username while it runs:
// each user starts with the folders of the data, the first the default; the home page of a user
// leads to them.
// Links start with the scheme and host the request came to, as the client cuts its BaseUri off them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Services
{
    public class TuneIn
    {
        private readonly TuneInData iData;
        /// <summary>
        /// Preset folders live only in memory, per username and ignoring case, and are lost when
        /// the program stops. The real service stores presets with the account.
        /// </summary>
        private readonly Dictionary<string, List<FolderState>> iFolders = new Dictionary<string, List<FolderState>>(StringComparer.OrdinalIgnoreCase);
        private string iBase;
        private string iUser;

        public TuneIn(string aPath)
        {
            iData = JsonSerializer.Deserialize<TuneInData>(File.ReadAllText(aPath), new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true });
        }

        public Reply Handle(Request aRequest)
        {
            iBase = aRequest.Scheme + "://" + aRequest.Host;
            iUser = aRequest.Q("username");
            if (!Request.Accepted(aRequest.Q("partnerId")))
            {
                return Fault(401, "Invalid partnerId");
            }
            switch (string.Join("/", aRequest.Segments).ToLowerInvariant())
            {
                case "browse.ashx": return Browse(aRequest);
                case "describe.ashx": return Describe(aRequest.Q("id") ?? string.Empty);
                case "search.ashx": return Search(aRequest);
                case "account.ashx": return Account(aRequest);
                case "preset.ashx": return Preset(aRequest);
                default: return Fault(404, "Unknown resource");
            }
        }

        private Reply Browse(Request aRequest)
        {
            string c = aRequest.Q("c");
            string id = aRequest.Q("id") ?? string.Empty;
            StationData station = iData.Stations.FirstOrDefault(s => s.Id == id);
            ShowData show = iData.Shows.FirstOrDefault(s => s.Id == id);
            switch (c)
            {
                case null:
                    if (aRequest.Q("id") == null)
                    {
                        IEnumerable<JsonNode> home = iData.Categories.Where(x => x.Home).Select(x => Outline("link", x.Text, "/Browse.ashx?c=" + x.C, null, x.C));
                        return Body("Browse", string.IsNullOrEmpty(iUser) ? home : new[] { Outline("link", Folder(null).Name, "/Browse.ashx?c=presets", null, "presets") }.Concat(home));
                    }
                    GenreData genre = iData.Genres.FirstOrDefault(g => g.Id == id);
                    if (genre == null) return Fault(404, "Invalid id");
                    string filter = aRequest.Q("filter") ?? string.Empty;
                    return Body(genre.Text, iData.Stations.Where(s => s.Genre == id && !filter.StartsWith("p")).Select(StationJson)
                                           .Concat(iData.Shows.Where(s => s.Genre == id && !filter.StartsWith("s")).Select(ShowJson)));
                case "schedule":
                    if (station == null) return Fault(404, "Invalid station");
                    return Body(station.Name, station.Schedule.OrderBy(x => x.Hour).Select(x => (JsonNode)new JsonObject
                    {
                        ["element"] = "outline",
                        ["type"] = "link",
                        ["guide_id"] = "e" + station.Id.Substring(1) + x.Hour.ToString("00"),
                        ["text"] = x.Title,
                        ["URL"] = iBase + (x.Show != null ? "/Describe.ashx?id=" + x.Show : "/Tune.ashx?id=" + station.Id),
                        ["image"] = Logo(x.Show ?? station.Id),
                        ["tz"] = "GMT",
                        ["start"] = Time(Today(x.Hour), false),
                        ["start_UTC"] = Time(Today(x.Hour), true),
                        ["duration"] = x.Duration * 60,
                        ["preset_id"] = x.Show ?? station.Id
                    }));
                case "topics":
                    if (show == null) return Fault(404, "Invalid show");
                    if (show.Topics.Count == 0) return Body(show.Name, new[] { Outline("text", "No podcasts available", null, string.Empty, null) });
                    return Body(show.Name, show.Topics.Select(t => (JsonNode)new JsonObject
                    {
                        ["element"] = "outline",
                        ["type"] = "audio",
                        ["text"] = t.Title,
                        ["URL"] = iBase + "/Tune.ashx?id=" + t.Id + "&sid=" + show.Id,
                        ["guide_id"] = t.Id,
                        ["subtext"] = t.Subtext,
                        ["image"] = Logo(show.Id),
                        ["topic_duration"] = t.Duration,
                        ["stream_type"] = "download",
                        ["item"] = "topic"
                    }));
                case "presets":
                    if (string.IsNullOrEmpty(iUser)) return Fault(400, "Missing username");
                    if (aRequest.Q("folderId") == null && Folders().Count > 1)
                    {
                        return Body("Presets", Folders().Select(f => Outline("link", f.Name, "/Browse.ashx?c=presets&folderId=" + f.Id, f.Id, null)));
                    }
                    FolderState folder = Folder(aRequest.Q("folderId"));
                    if (folder == null) return Fault(404, "Invalid folder");
                    return Body(folder.Name, folder.Items.Select(Item));
                default:
                    CategoryData category = iData.Categories.FirstOrDefault(x => x.C == c);
                    if (category == null) return Fault(400, "Invalid category");
                    List<JsonNode> items = category.Genres.Select(g => Outline("link", iData.Genres.First(x => x.Id == g).Text, "/Browse.ashx?id=" + g, g, null)).ToList();
                    List<JsonNode> stations = category.Stations.Select(Item).ToList();
                    List<JsonNode> shows = category.Shows.Select(Item).ToList();
                    if (stations.Count > 0 && shows.Count > 0)
                    {
                        items.Add(Group("Stations", c + "-stations", stations));
                        items.Add(Group("Shows", c + "-shows", shows));
                    }
                    else
                    {
                        items.AddRange(stations.Concat(shows));
                    }
                    return Body(category.Text, items);
            }
        }

        private Reply Describe(string aId)
        {
            StationData station = iData.Stations.FirstOrDefault(s => s.Id == aId);
            ShowData show = iData.Shows.FirstOrDefault(s => s.Id == aId);
            List<JsonNode> body = new List<JsonNode>();
            if (station != null)
            {
                // For every station, this stub sends reliability 99, format mp3, an empty phone
                // number and an email address built from the website host. The real service
                // reports each station's own details.
                body.Add(new JsonObject
                {
                    ["element"] = "station",
                    ["guide_id"] = station.Id,
                    ["preset_id"] = station.Id,
                    ["name"] = station.Name,
                    ["call_sign"] = station.CallSign,
                    ["slogan"] = station.Slogan,
                    ["frequency"] = station.Frequency,
                    ["band"] = station.Band,
                    ["url"] = station.Website,
                    ["detail_url"] = "http://tunein.com/radio/" + station.Id + "/",
                    ["logo"] = Logo(station.Id),
                    ["location"] = station.Location,
                    ["description"] = station.Description,
                    ["email"] = "studio@" + new Uri(station.Website).Host,
                    ["phone"] = "",
                    ["mailing_address"] = station.Location,
                    ["language"] = station.Language,
                    ["genre_id"] = station.Genre,
                    ["genre_name"] = iData.Genres.First(g => g.Id == station.Genre).Text,
                    ["has_schedule"] = station.Schedule.Count > 0,
                    ["has_topics"] = false,
                    ["twitter_id"] = "",
                    ["current_song"] = station.CurrentSong,
                    ["current_artist"] = station.CurrentArtist,
                    ["is_preset"] = IsPreset(station.Id),
                    ["tz"] = "GMT",
                    ["bitrate"] = station.Bitrate,
                    ["reliability"] = 99,
                    ["formats"] = "mp3",
                    ["subtext"] = Playing(station)
                });
            }
            else if (show != null)
            {
                SlotData slot = iData.Stations.SelectMany(s => s.Schedule).FirstOrDefault(x => x.Show == show.Id);
                DateTime start = Today(slot != null ? slot.Hour : 0);
                // Every show here gets the language English and empty email and phone fields. When
                // no schedule slot names the show, it starts at midnight UTC today and lasts sixty
                // minutes.
                body.Add(new JsonObject
                {
                    ["element"] = "show",
                    ["guide_id"] = show.Id,
                    ["title"] = show.Name,
                    ["hosts"] = show.Hosts,
                    ["description"] = show.Description,
                    ["location"] = iData.Stations.First(s => s.Id == show.Station).Location,
                    ["email"] = "",
                    ["phone"] = "",
                    ["language"] = "English",
                    ["start"] = Time(start, false),
                    ["start_utc"] = Time(start, true),
                    ["duration"] = ((slot != null ? slot.Duration : 60) * 60).ToString(),
                    ["url"] = iBase + "/Browse.ashx?c=topics&id=" + show.Id,
                    ["detail_url"] = "http://tunein.com/radio/" + show.Id + "/",
                    ["twitter_id"] = "",
                    ["logo"] = Logo(show.Id),
                    ["is_preset"] = IsPreset(show.Id),
                    ["has_topics"] = show.Topics.Count > 0
                });
            }
            return Body(aId, body);
        }

        private Reply Search(Request aRequest)
        {
            string query = aRequest.Q("query");
            string types = aRequest.Q("types") ?? "station,show";
            List<JsonNode> found = new List<JsonNode>();
            if (aRequest.Q("c") == "artist")
            {
                found.AddRange(iData.Stations.Where(s => Catalog.Matches(query, s.CurrentArtist)).Select(StationJson));
            }
            else
            {
                if (types.Contains("station"))
                {
                    found.AddRange(iData.Stations.Where(s => Catalog.Matches(query, s.Name, s.Slogan, s.Location, s.Description, GenreText(s.Genre))).Select(StationJson));
                }
                if (types.Contains("show"))
                {
                    found.AddRange(iData.Shows.Where(s => Catalog.Matches(query, s.Name, s.Hosts, s.Description, GenreText(s.Genre))).Select(ShowJson));
                }
            }
            if (found.Count == 0)
            {
                found.Add(Outline("text", "No results for " + query, null, null, null));
            }
            return Body("Search Results: " + query, found);
        }

        private Reply Account(Request aRequest)
        {
            if (aRequest.Q("c") != "auth") return Fault(400, "Invalid command");
            // Authentication here accepts any non-empty username with a password that passes the
            // token rule. The real service checks the password against the account.
            bool ok = !string.IsNullOrEmpty(iUser) && Request.Accepted(aRequest.Q("password"));
            JsonObject head = new JsonObject { ["title"] = "Account", ["status"] = ok ? "200" : "401" };
            if (!ok) head["fault"] = "Invalid username or password";
            return Reply.Json(new JsonObject { ["head"] = head, ["body"] = new JsonArray() });
        }

        private Reply Preset(Request aRequest)
        {
            if (string.IsNullOrEmpty(iUser)) return Fault(400, "Missing username");
            string c = aRequest.Q("c");
            List<FolderState> folders = Folders();
            if (c == "listFolders")
            {
                return Body("Presets", folders.Select(f => (JsonNode)new JsonObject
                {
                    ["element"] = "outline",
                    ["type"] = "link",
                    ["text"] = f.Name,
                    ["url"] = iBase + "/Browse.ashx?c=presets&folderId=" + f.Id,
                    ["guide_id"] = f.Id,
                    ["is_default"] = f.Default
                }));
            }
            if (!Request.Accepted(aRequest.Q("password"))) return Fault(401, "Invalid username or password");
            string id = aRequest.Q("id");
            string folderId = aRequest.Q("folderId");
            FolderState folder = Folder(folderId);
            switch (c)
            {
                case "add":
                    if (folder == null || !(iData.Stations.Any(s => s.Id == id) || iData.Shows.Any(s => s.Id == id))) return Fault(400, "Invalid id or folder");
                    if (!folder.Items.Contains(id)) folder.Items.Add(id);
                    break;
                case "remove":
                    foreach (FolderState f in folders.Where(f => folderId == null || f.Id == folderId)) f.Items.Remove(id);
                    break;
                case "addFolder":
                    if (string.IsNullOrEmpty(aRequest.Q("name"))) return Fault(400, "Missing name");
                    folders.Add(new FolderState { Id = "f" + (folders.Select(f => int.Parse(f.Id.Substring(1))).Max() + 1), Name = aRequest.Q("name"), Items = new List<string>() });
                    return Body("Presets", new[] { Outline("text", "Folder added", null, null, null) });
                case "removeFolder":
                    if (folder == null || folderId == null || folder.Default) return Fault(400, "Invalid folder");
                    folders.Remove(folder);
                    break;
                case "renameFolder":
                    if (folder == null || folderId == null || string.IsNullOrEmpty(aRequest.Q("name"))) return Fault(400, "Invalid folder or name");
                    folder.Name = aRequest.Q("name");
                    break;
                default:
                    return Fault(400, "Invalid command");
            }
            return Body("Presets", new JsonNode[0]);
        }

        #region State

        private List<FolderState> Folders()
        {
            List<FolderState> folders;
            if (!iFolders.TryGetValue(iUser, out folders))
            {
                folders = iData.Folders.Select((f, i) => new FolderState { Id = "f" + (i + 1), Name = f.Name, Default = i == 0, Items = new List<string>(f.Items) }).ToList();
                iFolders[iUser] = folders;
            }
            return folders;
        }

        /// <summary>
        /// The user's folder aId, or the default folder when aId is null.
        /// </summary>
        private FolderState Folder(string aId)
        {
            return Folders().FirstOrDefault(f => aId == null ? f.Default : f.Id == aId);
        }

        private bool IsPreset(string aId)
        {
            return !string.IsNullOrEmpty(iUser) && Folders().Any(f => f.Items.Contains(aId));
        }

        #endregion

        #region Shapes

        private Reply Body(string aTitle, IEnumerable<JsonNode> aItems)
        {
            return Reply.Json(new JsonObject { ["head"] = new JsonObject { ["title"] = aTitle, ["status"] = "200" }, ["body"] = new JsonArray(aItems.ToArray()) });
        }

        private static Reply Fault(int aStatus, string aMessage)
        {
            return Reply.Json(new JsonObject { ["head"] = new JsonObject { ["status"] = aStatus.ToString(), ["fault"] = aMessage }, ["body"] = new JsonArray() }, aStatus);
        }

        private JsonNode Outline(string aType, string aText, string aLink, string aGuideId, string aKey)
        {
            JsonObject item = new JsonObject { ["element"] = "outline", ["type"] = aType, ["text"] = aText };
            if (aLink != null) item["URL"] = iBase + aLink;
            if (aGuideId != null) item["guide_id"] = aGuideId;
            if (aKey != null) item["key"] = aKey;
            return item;
        }

        private static JsonNode Group(string aText, string aKey, List<JsonNode> aChildren)
        {
            return new JsonObject { ["element"] = "outline", ["text"] = aText, ["key"] = aKey, ["children"] = new JsonArray(aChildren.ToArray()) };
        }

        private JsonNode Item(string aId)
        {
            StationData station = iData.Stations.FirstOrDefault(s => s.Id == aId);
            return station != null ? StationJson(station) : ShowJson(iData.Shows.First(s => s.Id == aId));
        }

        private JsonNode StationJson(StationData aStation)
        {
            return new JsonObject
            {
                ["element"] = "outline",
                ["type"] = "audio",
                ["text"] = aStation.Name,
                ["URL"] = iBase + "/Tune.ashx?id=" + aStation.Id,
                ["bitrate"] = aStation.Bitrate,
                ["reliability"] = 99,
                ["guide_id"] = aStation.Id,
                ["subtext"] = Playing(aStation),
                ["genre_id"] = aStation.Genre,
                ["formats"] = "mp3",
                ["item"] = "station",
                ["image"] = Logo(aStation.Id),
                ["now_playing_id"] = aStation.Id,
                ["preset_id"] = aStation.Id,
                ["current_track"] = Playing(aStation),
                ["is_preset"] = IsPreset(aStation.Id)
            };
        }

        private JsonNode ShowJson(ShowData aShow)
        {
            return new JsonObject
            {
                ["element"] = "outline",
                ["type"] = "link",
                ["text"] = aShow.Name,
                ["URL"] = iBase + "/Browse.ashx?c=topics&id=" + aShow.Id,
                ["guide_id"] = aShow.Id,
                ["subtext"] = aShow.Hosts,
                ["genre_id"] = aShow.Genre,
                ["item"] = "show",
                ["image"] = Logo(aShow.Id),
                ["preset_id"] = aShow.Id,
                ["is_preset"] = IsPreset(aShow.Id)
            };
        }

        private static string Playing(StationData aStation)
        {
            return string.IsNullOrEmpty(aStation.CurrentArtist) ? aStation.CurrentSong : aStation.CurrentArtist + " - " + aStation.CurrentSong;
        }

        private string GenreText(string aId)
        {
            return iData.Genres.First(g => g.Id == aId).Text;
        }

        private static string Logo(string aId)
        {
            return "http://cdn-radiotime-logos.tunein.com/" + aId + "q.png";
        }

        private static DateTime Today(int aHour)
        {
            return DateTime.UtcNow.Date.AddHours(aHour);
        }

        private static string Time(DateTime aUtc, bool aZone)
        {
            return aUtc.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss") + (aZone ? "Z" : string.Empty);
        }

        #endregion

        #region Data

        public class TuneInData
        {
            public List<CategoryData> Categories;
            public List<GenreData> Genres;
            public List<FolderData> Folders;
            public List<StationData> Stations;
            public List<ShowData> Shows;
        }

        public class CategoryData
        {
            public string C;
            public string Text;
            public bool Home = true;
            public List<string> Genres = new List<string>();
            public List<string> Stations = new List<string>();
            public List<string> Shows = new List<string>();
        }

        public class GenreData
        {
            public string Id;
            public string Text;
        }

        public class StationData
        {
            public string Id, Name, Slogan, Genre, Frequency, Band, CallSign, Location, Language, Description, Website, CurrentArtist, CurrentSong;
            public int Bitrate;
            public List<SlotData> Schedule = new List<SlotData>();
        }

        public class SlotData
        {
            public int Hour;
            public int Duration;
            public string Title;
            public string Show;
        }

        public class ShowData
        {
            public string Id, Name, Hosts, Genre, Station, Description;
            public List<TopicData> Topics = new List<TopicData>();
        }

        public class TopicData
        {
            public string Id, Title, Subtext;
            public int Duration;
        }

        public class FolderData
        {
            public string Name;
            public List<string> Items;
        }

        public class FolderState
        {
            public string Id;
            public string Name;
            public bool Default;
            public List<string> Items;
        }

        #endregion
    }
}

using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Xunit;

namespace Tests
{
    /// <summary>
    /// The program in the Kitchen (a room whose player offers Tidal, Qobuz and TuneIn).
    /// </summary>
    public sealed class KitchenProgram : IDisposable
    {
        public KitchenProgram()
        {
            Program = new KazooProgram(KazooProgram.DataWithHomeLibrary("Kitchen"));
        }

        public KazooProgram Program { get; private set; }

        public void Dispose()
        {
            Program.Dispose();
        }
    }

    /// <summary>
    /// Jobs 25-31: streaming services through the views, as the browser drives them.
    /// </summary>
    public class StreamingTests : IClassFixture<KitchenProgram>
    {
        private readonly KazooProgram iProgram;

        public StreamingTests(KitchenProgram aFixture)
        {
            iProgram = aFixture.Program;
        }

        [Fact]
        public void LoginShowsTheServiceAndSavesTheUsername()
        {
            using (var tab = iProgram.OpenTab())
            {
                Login(tab, "Tidal", "alice@example.com");
                tab.PollUntil("Staff Picks");
                tab.PollUntil(s => File.ReadAllText(Path.Combine(iProgram.DataFolder, "Kazoo", "Options.json")).Contains("alice@example.com"));
                // Job 27: an artist's tile under New opens her biography and albums.
                MusicTests.ShowLists(tab, "Hollow Ridge");
                int from = tab.Statements.Length;
                MusicTests.Click(tab, "Artists");
                tab.Click(StreamingFavouriteTests.Tile(tab, from, "Nilsa Dunmore"));
                MusicTests.ShowLists(tab, s => tab.Statements.IndexOf("Nilsa Dunmore sings", from) > 0 && tab.Statements.IndexOf("Hollow Ridge", from) > 0);
            }
        }

        [Fact]
        public void SearchTidalFindsArtistsTracksAndAlbums()
        {
            using (var tab = iProgram.OpenTab())
            {
                Login(tab, "Tidal", "alice@example.com");
                tab.PollUntil("Staff Picks");
                int from = tab.Statements.Length;
                string box = Created(tab, 0, "ohjtextbox\").attr(\"data-placeholder\",\"Find Music on Tidal");
                tab.Send(box, "ohjtextboxthrottledchange", "value", "mara");
                tab.PollUntil(s => s.Contains(".html(\"Artists\")") && s.Contains(".html(\"Tracks\")") && s.Contains(".html(\"Albums\")"));
                ScrollLists(tab, from);
                tab.PollUntil("Mara Quell");
                // The tab chosen stays chosen when later searches, which find artists first, have loaded.
                tab.Click(tab.Find(@"\$\('#(c\d+)'\)\.html\(""Albums <small>"));
                foreach (string text in new[] { "mar", "ma" })
                {
                    AlbumsChosen(tab, Search(tab, box, text));
                }
            }
        }

        [Fact]
        public void TuneInStationDetailsShowTheScheduleAsLines()
        {
            using (var tab = iProgram.OpenTab())
            {
                Login(tab, "TuneIn", "bob@example.com");
                MusicTests.ShowLists(tab, "Local Radio");
                MusicTests.Click(tab, "Local Radio");
                MusicTests.ShowLists(tab, "Stations");
                MusicTests.Click(tab, "Stations");
                MusicTests.ShowLists(tab, "Harbour Jazz FM");
                MusicTests.Click(tab, "Harbour Jazz FM");
                tab.Send(tab.IdOfClass("disclosure"), "vclick");
                tab.PollUntil("Station Info");
                MusicTests.Click(tab, "Station Info");
                MusicTests.ShowLists(tab, "\"Schedule:\"");
                tab.PollUntil(s => Regex.IsMatch(tab.Statements, @"\.html\(""\d\d:\d\d[AP]M - [^""]+<br>"));
            }
        }

        [Fact]
        public void TidalBannerOpensTheSignUpFrame()
        {
            using (var tab = iProgram.OpenTab())
            {
                tab.PollUntil(s => Regex.IsMatch(s, @"\.text\(""Tidal""\)"));
                tab.Send(Clickable(tab, "Tidal"), "vclick");
                var banner = new Regex(@"\$\('#(c\d+)'\)\.attr\(""src"",""http://www\.registrations\.example/img/tidal-banner\.png""\)");
                tab.PollUntil(s => banner.IsMatch(s));
                tab.Send(banner.Match(tab.Statements).Groups[1].Value, "click");
                tab.PollUntil("http://www.registrations.example/tidal?installId=");
            }
        }

        [Fact]
        public void AWrongQobuzPasswordIsRefused()
        {
            using (var tab = iProgram.OpenTab())
            {
                Login(tab, "Qobuz", "carol@example.com", "expired-1");
                int panel = tab.Statements.IndexOf("Got a Qobuz account?");
                string error = Regex.Match(tab.Statements.Substring(panel), @"\$\('#(c\d+)'\)\.text\(""Wrong Username or Password""\)").Groups[1].Value;
                tab.PollUntil("$('#" + error + "').stop(true,true).fadeIn(0)");
            }
        }

        /// <summary>
        /// Sends aText to the search box aBox and waits until the search has loaded; returns where it began.
        /// </summary>
        internal static int Search(KazooTab aTab, string aBox, string aText)
        {
            int from = aTab.Statements.Length;
            aTab.Send(aBox, "ohjtextboxthrottledchange", "value", aText);
            string view = aTab.IdOfClass("search-view");
            string loader = aTab.Awaiting(() => Regex.Matches(aTab.Statements.Substring(from), @"\$\('#" + view + @"'\)\.append\(\$\('#(c\d+)'\)\)").Select(m => m.Groups[1].Value)
                .FirstOrDefault(id => aTab.Statements.Contains("$('#" + id + "').addClass(\"spinner iconrotate spinner-lg")));
            aTab.PollUntil(s => aTab.Statements.IndexOf("$('#xappforms-pool').append($('#" + loader + "'))", from) > 0);
            return from;
        }

        /// <summary>
        /// Of the search's tabs made after aFrom, Albums is the one last made active.
        /// </summary>
        internal static void AlbumsChosen(KazooTab aTab, int aFrom)
        {
            string albums = Regex.Match(aTab.Statements.Substring(aFrom), @"\$\('#(c\d+)'\)\.html\(""Albums <small>").Groups[1].Value;
            var tabs = Regex.Matches(aTab.Statements.Substring(aFrom), @"\$\('#(c\d+)'\)\.html\(""\w+ <small>").Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(albums, Regex.Matches(aTab.Statements.Substring(aFrom), @"\$\('#(c\d+)'\)\.addClass\(""common-text-active""\)").Select(m => m.Groups[1].Value).Last(tabs.Contains));
        }

        /// <summary>
        /// Opens the service from its Home tile and logs in through the tab's credentials panel.
        /// </summary>
        internal static int Login(KazooTab aTab, string aService, string aUser, string aPassword = "secret")
        {
            aTab.PollUntil("Got a " + aService + " account?");
            aTab.PollUntil(s => Regex.IsMatch(aTab.Statements, @"\.text\(""" + aService + @"""\)"));
            aTab.Send(Clickable(aTab, aService), "vclick");
            int panel = aTab.Statements.IndexOf("Got a " + aService + " account?");
            // A user types once the panel shows; a service still logged in from an earlier tab shows its music instead.
            string login = Regex.Matches(aTab.Statements.Substring(0, panel), @"\$\('#(c\d+)'\)\.addClass\(""full-height credentials-container""\)").Last().Groups[1].Value;
            string music = Regex.Match(aTab.Statements.Substring(panel), @"\$\('#(c\d+)'\)\.addClass\(""full-height common-background""\)").Groups[1].Value;
            aTab.PollUntil(s => Shown(aTab, login) || Shown(aTab, music));
            if (!Shown(aTab, login))
            {
                return aTab.Statements.Length;
            }
            aTab.Send(Created(aTab, panel, "ohjtextbox"), "ohjtextboxchange", "value", aUser);
            aTab.Send(Created(aTab, panel, "ohjtextbox\").attr(\"data-placeholder\",\"\").attr(\"data-okbutton", 1), "ohjtextboxchange", "value", aPassword);
            int from = aTab.Statements.Length;
            aTab.Send(Created(aTab, panel, "ohjbutton"), "vclick");
            return from;
        }

        private static bool Shown(KazooTab aTab, string aId)
        {
            return aTab.Statements.LastIndexOf("$('#" + aId + "').stop(true,true).fadeIn(") > aTab.Statements.LastIndexOf("$('#" + aId + "').stop(true,true).fadeOut(");
        }

        /// <summary>
        /// The id of the aSkip'th control of the given data-ohj kind created after aFrom.
        /// </summary>
        internal static string Created(KazooTab aTab, int aFrom, string aKind, int aSkip = 0)
        {
            return aTab.Awaiting(() => new Regex(@"attr\('id',""(c\d+)""\)\.attr\(""data-ohj"",""" + Regex.Escape(aKind)).Matches(aTab.Statements.Substring(aFrom)).Cast<Match>().Skip(aSkip).First().Groups[1].Value);
        }

        /// <summary>
        /// The nearest control holding the text aText that takes clicks.
        /// </summary>
        internal static string Clickable(KazooTab aTab, string aText)
        {
            return aTab.Awaiting(() => ClickableNow(aTab, aText));
        }

        private static string ClickableNow(KazooTab aTab, string aText)
        {
            string statements = aTab.Statements;
            string id = aTab.IdOfText(aText);
            while (!statements.Contains("$('#" + id + "').on('vclick'"))
            {
                var parents = Regex.Matches(statements, @"\$\('#(c\d+)'\)\.append\(\$\('#" + id + @"'\)\)");
                id = parents[parents.Count - 1].Groups[1].Value;
            }
            return id;
        }

        /// <summary>
        /// Tells every list refreshed after aFrom that all its items are in view, as the browser
        /// does when it shows them.
        /// </summary>
        private static void ScrollLists(KazooTab aTab, int aFrom)
        {
            var list = new Regex(@"\$\('#(c\d+)'\)\.data\('ohj'\)\.refresh\(([1-9]\d*),");
            aTab.PollUntil(s => list.IsMatch(aTab.Statements.Substring(aFrom)));
            foreach (Match m in list.Matches(aTab.Statements.Substring(aFrom)))
            {
                aTab.Send(m.Groups[1].Value, "listscroll", "start", "0", "end", m.Groups[2].Value, "velocity", "0", "width", "1000");
            }
        }
    }

    public class StreamingTuneInTests
    {
        /// <summary>
        /// Job 31: a programme's Play All queues its topics, and its favourite, with the TuneIn password
        /// given at login, goes into the folder chosen. A program of its own: it leaves the TuneIn view in a programme.
        /// </summary>
        [Fact]
        public void TuneInPlaysAllOfAProgrammeAndFavouritesItIntoAFolder()
        {
            using (var program = new KitchenProgram())
            using (var tab = program.Program.OpenTab())
            {
                StreamingTests.Login(tab, "TuneIn", "dave");
                MusicTests.ShowLists(tab, "Podcasts");
                MusicTests.Click(tab, "Podcasts");
                MusicTests.ShowLists(tab, "Harbour Sessions");
                MusicTests.Click(tab, "Harbour Sessions");
                MusicTests.ShowLists(tab, "Play All", "Favourite");
                MusicTests.Click(tab, "Play All");
                tab.PollUntil("Harbour Sessions: Summer Special");
                MusicTests.Click(tab, "Favourite");
                MusicTests.ShowLists(tab, "Evening");
                tab.Click("Evening");
                tab.PollUntil("Added to 'Evening'");
            }
        }
    }

    /// <summary>
    /// Job 30 with a program of its own: it leaves the Tidal view on My Tidal.
    /// </summary>
    public class StreamingFavouriteTests
    {
        [Fact]
        public void FavouriteATidalAlbumShowsItInMyTidalAndUnfavouriteTakesItOut()
        {
            using (var program = new KitchenProgram())
            using (var tab = program.Program.OpenTab())
            {
                StreamingTests.Login(tab, "Tidal", "alice@example.com");
                AlbumAction(tab, Tile(tab, 0, "Hollow Ridge"), "Favourite");
                tab.PollUntil("\"Unfavourite\"");
                int from = tab.Statements.Length;
                tab.Click("My Tidal");
                MusicTests.ShowLists(tab, "\"Favourite Albums\"");
                // My Tidal's own row of favourite albums shows it first; the tile clicked is the full list's.
                Tile(tab, from, "Hollow Ridge");
                from = tab.Statements.Length;
                tab.Click(tab.TextIn("Favourite Albums", "view-list-item"));
                AlbumAction(tab, Tile(tab, from, "Hollow Ridge"), "Unfavourite");
                // My Tidal's favourite albums list is left with one.
                Func<int, string> list = n => Regex.Matches(tab.Statements, @"\$\('#(c\d+)'\)\.data\('ohj'\)\.refresh\(" + n + ",").Select(m => m.Groups[1].Value)
                    .FirstOrDefault(id => tab.Statements.IndexOf("attr('id',\"" + id + "\")", from) > 0);
                tab.PollUntil(s => list(1) != null);
                // Left empty, the list is hidden; a favourite made then still reaches it.
                string nightTram = Tile(tab, from, "Night Tram");
                AlbumAction(tab, nightTram, "Unfavourite");
                tab.PollUntil(s => list(0) != null);
                int emptied = tab.Statements.Length;
                AlbumAction(tab, nightTram, "Favourite");
                tab.PollUntil(s => tab.Statements.IndexOf("$('#" + list(1) + "').data('ohj').refresh(1,", emptied) > 0);
            }
        }

        /// <summary>
        /// The tile showing aText in a list made after aFrom, once the list, told that it is in view, shows it.
        /// </summary>
        internal static string Tile(KazooTab aTab, int aFrom, string aText)
        {
            var tile = new Regex(@"visual\$eval\('c\d+', \{[^\n]*\$\('#(c\d+)'\)\.text\(\\""" + Regex.Escape(aText) + @"\\""\)[^\n]*\n\$\('#(c\d+)'\)\.data\('ohj'\)\.showItem");
            Func<Match> found = () => tile.Matches(aTab.Statements.Substring(aFrom)).LastOrDefault(m => aTab.Statements.IndexOf("attr('id',\"" + m.Groups[2].Value + "\")", aFrom) > 0);
            MusicTests.ShowLists(aTab, s => found() != null);
            return found().Groups[1].Value;
        }

        /// <summary>
        /// Opens the album of aTile and, from the actions of the album dialog that opens (not a list header's),
        /// clicks aAction; the album's details there are titled as an album's (job 33).
        /// </summary>
        internal static void AlbumAction(KazooTab aTab, string aTile, string aAction)
        {
            int from = aTab.Statements.Length;
            aTab.Click(aTile);
            Func<string> actions = () => Regex.Matches(aTab.Statements.Substring(from), @"\$\('#(c\d+)'\)\.addClass\(""(?:[^""]* )?album-actions-widget[ ""]")
                .Select(m => m.Groups[1].Value).FirstOrDefault(id => aTab.Ancestor(id, "view-media-modal") != null);
            MusicTests.ShowLists(aTab, s => actions() != null);
            aTab.Click(aTab.FirstIn(actions(), "disclosure"));
            aTab.PollUntil(s => s.Contains("\"" + aAction + "\"") && s.Contains("\"Album Info\""));
            aTab.Click(aAction);
        }
    }

    /// <summary>
    /// Job 26 in the Lounge, whose player has Qobuz switched off (its own program: it enables it).
    /// </summary>
    public class StreamingEnableTests
    {
        [Fact]
        public void EnableQobuzThenLogInAndOut()
        {
            // Its Home tile is hidden while Qobuz is off, so the view is opened by argument.
            using (var program = new KazooProgram(null, "kazoo://open?room=Lounge&select=qobuz"))
            using (var tab = program.OpenTab())
            {
                tab.PollUntil(s => tab.Statements.Contains("Qobuz is not enabled"));
                tab.Send(StreamingTests.Created(tab, tab.Statements.IndexOf("Qobuz is not enabled"), "ohjbutton"), "vclick");
                tab.PollUntil(s => tab.Statements.Contains("Got a Qobuz account?"));
                int panel = tab.Statements.IndexOf("Got a Qobuz account?");
                tab.Send(StreamingTests.Created(tab, panel, "ohjtextbox"), "ohjtextboxchange", "value", "bob@example.com");
                tab.Send(StreamingTests.Created(tab, panel, "ohjtextbox\").attr(\"data-placeholder\",\"\").attr(\"data-okbutton", 1), "ohjtextboxchange", "value", "secret");
                int from = tab.Statements.Length;
                // Logged in while the service is out, its lists fail; Retry brings them once it is back.
                program.StopServices();
                tab.Send(StreamingTests.Created(tab, panel, "ohjbutton"), "vclick");
                tab.PollUntil(s => tab.Statements.IndexOf("My Qobuz", from) > 0 && tab.Statements.IndexOf("There was a problem retrieving your content", from) > 0);
                program.StartServices();
                MusicTests.Click(tab, "Retry");
                MusicTests.ShowLists(tab, "Weather Systems");
                // Job 33: its details show its year.
                from = tab.Statements.Length;
                StreamingFavouriteTests.AlbumAction(tab, StreamingFavouriteTests.Tile(tab, 0, "Weather Systems"), "Album Info");
                tab.PollUntil(s => tab.Statements.IndexOf("\"2020\"", from) > 0);
                string button = tab.Awaiting(() => Regex.Matches(tab.Statements, @"\$\('#(c\d+)'\)\.addClass\(""common-link right btn-credentials""\)")[1].Groups[1].Value);
                from = tab.Statements.Length;
                tab.Send(button, "click");
                tab.PollUntil(s => tab.Statements.IndexOf("\"Logout\"", from) > 0);
                from = tab.Statements.Length;
                tab.Send(tab.IdOfText("Logout"), "vclick");
                string login = Regex.Matches(tab.Statements.Substring(0, panel), @"\$\('#(c\d+)'\)\.addClass\(""full-height credentials-container""\)").Cast<Match>().Last().Groups[1].Value;
                tab.PollUntil(s => tab.Statements.IndexOf("$('#" + login + "').stop(true,true).fadeIn(0)", from) > 0);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Xunit;

namespace Tests
{
    /// <summary>
    /// My Music on the simulated media server (jobs 23, 24, 32-34): browse, search, artist info,
    /// item details and its report, each through a tab as the browser drives it.
    /// </summary>
    public class MusicTests : IClassFixture<MusicTests.Program>
    {
        public class Program : IDisposable
        {
            public readonly KazooProgram Kazoo = new KazooProgram(KazooProgram.DataWithHomeLibrary(), "kazoo://open?room=Kitchen&select=music");

            public void Dispose()
            {
                Kazoo.Dispose();
            }
        }

        private readonly KazooProgram iProgram;

        public MusicTests(Program aProgram)
        {
            iProgram = aProgram.Kazoo;
        }

        [Fact]
        public void BrowseAlbumsOpensAnAlbumWithItsTracks()
        {
            using (var tab = OpenMusic())
            {
                Click(tab, "Lanterns");
                ShowLists(tab, "Harbour Lights");
                tab.PollUntil(s => tab.Statements.Contains("Night Tide"));
                Assert.DoesNotContain("Rain Study", tab.Statements);
                // Closing the album disposes its dialog and its rows' track actions.
                string dialog = tab.IdOfClass("view-media-modal"), actions = tab.IdOfClass("widget-track-track-actions");
                tab.Send(dialog, "close");
                tab.PollUntil(s => s.Contains("$('#" + dialog + "').remove()") && s.Contains("$('#" + actions + "').remove()"));
            }
        }

        [Fact]
        public void SearchFindsAnAlbumAndItsArtistLinkSearchesTheArtist()
        {
            using (var tab = OpenMusic())
            {
                string box = tab.Find(@"attr\('id',""(c\d+)""\)\.attr\(""data-ohj"",""ohjtextbox""\)\.attr\(""data-placeholder"",""Find Music""\)");
                tab.Send(box, "ohjtextboxthrottledchange", "value", "paper");
                tab.PollUntil("Albums <small>(1)</small>");
                Click(tab, "Albums <small>(1)</small>");
                ShowLists(tab, "Paper Kites");
                Click(tab, "Paper Kites", "view-tile");
                ShowLists(tab, "Glass Harbour");
                tab.Click(tab.TextIn("The Longhand", "search-link"));
                tab.PollUntil("Artists <small>(1)</small>");
                ShowLists(tab, "Copper Roads");
            }
        }

        [Fact]
        public void ArtistShowsTheLastFmBiographyAndImage()
        {
            using (var tab = OpenMusic())
            {
                Click(tab, "Artists");
                ShowLists(tab, "Mira Holt");
                Click(tab, "Mira Holt");
                ShowLists(tab, "guitarist and composer", "http://lastfm-img2.akamaized.net/i/u/");
            }
        }

        [Fact]
        public void ItemDetailsShowTheAlbumsMetadataAndReportItToTheVendor()
        {
            using (var tab = OpenMusic())
            {
                Click(tab, "Open Fields");
                ShowLists(tab, "Blue Hills");
                tab.Send(tab.Awaiting(() => Regex.Matches(tab.Statements.Substring(tab.Statements.LastIndexOf("\"data-ohj\",\"ohjdialog\"")), @"\$\('#(c\d+)'\)\.addClass\(""[^""]*\bdisclosure\b").First().Groups[1].Value), "vclick");
                tab.PollUntil("Album Info");
                Click(tab, "Album Info");
                tab.PollUntil(s => s.Contains("Report Album Info to Peldevio") && s.Contains("\"Folk\"") && s.Contains("\"2015\""));
                Click(tab, "Report Album Info to Peldevio");
                tab.PollUntil("Problem report");
                Click(tab, "Problem report");
                tab.PollUntil("ohjtextareachange");
                tab.Send(LastId(tab, @"xappforms\.tx\('(c\d+)', 'ohjtextareachange'"), "ohjtextareachange", "value", "The year is wrong");
                tab.PollUntil(".data('ohj').enable();");
                string thanks = tab.Awaiting(() => Parents(tab)[LastId(tab, @"\$\('#(c\d+)'\)\.text\(""Thank you""\)")]);
                Click(tab, "Report to Peldevio");
                tab.PollUntil("$('#" + thanks + "').stop(true,true).fadeIn(0);");
                using (var vendor = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { Proxy = new System.Net.WebProxy(iProgram.Proxy) }))
                {
                    Assert.Contains("Album Title: : Open Fields", vendor.GetStringAsync("http://reports.vendor.example/api/report").Result);
                }
            }
        }

        private KazooTab OpenMusic()
        {
            var tab = iProgram.OpenTab();
            tab.PollUntil("Classical");
            Click(tab, "Albums");
            ShowLists(tab, "Winter Suites");
            return tab;
        }

        /// <summary>
        /// Reports every dialog open, image loaded and list scrolled to its top, as the browser does, until
        /// all of aTexts appear.
        /// </summary>
        internal static void ShowLists(KazooTab aTab, params string[] aTexts)
        {
            ShowLists(aTab, s => aTexts.All(s.Contains));
        }

        /// <summary>
        /// As above, until aShown holds for the statements that arrived meanwhile.
        /// </summary>
        internal static void ShowLists(KazooTab aTab, Func<string, bool> aShown)
        {
            var shown = new HashSet<string>();
            int from = aTab.Statements.Length, refreshed = 0;
            aTab.PollUntil(s =>
            {
                // A refreshed list tells again what is in view, as the browser's does: the refresh dropped the reads it had asked for.
                var refreshes = Regex.Matches(aTab.Statements.Substring(from), @"\$\('#(c\d+)'\)\.data\('ohj'\)\.refresh\(\d+,");
                for (; refreshed < refreshes.Count; refreshed++)
                {
                    shown.Remove(refreshes[refreshed].Groups[1].Value);
                }
                foreach (Match m in Regex.Matches(aTab.Statements, @"xappforms\.tx\('(c\d+)', '(listscroll|open|load)',\[(\['scroll')?"))
                {
                    if (shown.Add(m.Groups[1].Value))
                    {
                        if (m.Groups[3].Success)
                        {
                            // A list of groups shows its rows once it knows its height and offset.
                            aTab.Send(m.Groups[1].Value, "sizechanged", "viewportHeight", "700");
                            aTab.Send(m.Groups[1].Value, "listscroll", "scroll", "0");
                        }
                        else
                        {
                            aTab.Send(m.Groups[1].Value, m.Groups[2].Value, "start", "0", "end", "30", "velocity", "0", "width", "1000");
                        }
                    }
                }
                return aShown(s);
            });
        }

        /// <summary>
        /// A vclick on the nearest control around the last one showing aText that listens for it.
        /// </summary>
        internal static void Click(KazooTab aTab, string aText, string aClass = null)
        {
            aTab.Send(aTab.Awaiting(() => Clickable(aTab, aText, aClass)), "vclick");
        }

        private static string Clickable(KazooTab aTab, string aText, string aClass)
        {
            string s = aTab.Statements;
            var parents = Parents(aTab);
            string id = Regex.Matches(s, @"\$\('#(c\d+)'\)\.(?:text|html)\(\\?""" + Regex.Escape(aText) + @"\\?""\)").Select(m => m.Groups[1].Value)
                .Last(i => aClass == null || Regex.IsMatch(s, @"\$\('#" + parents[i] + @"'\)\.addClass\(""[^""]*\b" + aClass));
            while (!s.Contains("xappforms.tx('" + id + "', 'vclick'"))
            {
                id = parents[id];
            }
            return id;
        }

        /// <summary>
        /// The container each control was put in, by id.
        /// </summary>
        private static Dictionary<string, string> Parents(KazooTab aTab)
        {
            var parents = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(aTab.Statements, @"\$\('#(c\d+)'\)\.(?:append\(\$\('#|data\('ohj'\)\.setItem\(\d+,'#)(c\d+)'"))
            {
                parents[m.Groups[2].Value] = m.Groups[1].Value;
            }
            return parents;
        }

        /// <summary>
        /// Picks the media server in the Settings dropdown.
        /// </summary>
        internal static void ChooseServer(KazooTab aTab, string aName)
        {
            var items = aTab.Awaiting(() => Regex.Matches(aTab.Statements, @"\$\('#(c\d+)'\)\.data\('ohj'\)\.setItems\(""(.*)""\);").Last(m => m.Value.Contains(aName)));
            string value = Regex.Match(items.Groups[2].Value, @"\{\\""value\\"":(\d+),\\""name\\"":\\""" + aName).Groups[1].Value;
            aTab.Send(items.Groups[1].Value, "change", "value", value, "name", aName);
        }

        internal static string LastId(KazooTab aTab, string aPattern)
        {
            return aTab.Find(aPattern);
        }
    }

    /// <summary>
    /// My Music on a server that can neither list nor search (job 23's folder tree, job 24).
    /// </summary>
    public class MusicFolderTests
    {
        /// <summary>
        /// A server that can neither list nor search: its folder tree, back to the folder above,
        /// and a search box that says so.
        /// </summary>
        [Fact]
        public void AServerWithoutListOrSearchIsBrowsedAsAFolderTree()
        {
            using (var program = new KazooProgram(KazooProgram.DataWithHomeLibrary(), "kazoo://open?room=Kitchen&select=music"))
            using (var tab = OnServer(program, "Workshop NAS"))
            {
                MusicTests.ShowLists(tab, "Composers");
                string box = tab.Find(@"attr\('id',""(c\d+)""\)\.attr\(""data-ohj"",""ohjtextbox""\)\.attr\(""data-placeholder"",""Find Music""\)");
                Assert.EndsWith("\"Search unavailable\"", MusicTests.LastId(tab, @"\$\('#" + box + @"'\)\.data\('ohj'\)\.setPlaceholder\((""[^""]*"")"));
                MusicTests.Click(tab, "Artists");
                MusicTests.ShowLists(tab, "Nell Ashby");
                MusicTests.Click(tab, "Nell Ashby");
                MusicTests.ShowLists(tab, "Tin Lanterns");
                tab.Send(tab.Awaiting(() => Regex.Matches(tab.Statements, @"\$\('#c(\d+)'\)\.addClass\(""[^""]*icon-Folder-Back").Select(m => int.Parse(m.Groups[1].Value)).Last(i => i < int.Parse(box.Substring(1)))).ToString().Insert(0, "c"), "vclick");
                MusicTests.ShowLists(tab, "Nell Ashby");
            }
        }

        /// <summary>
        /// A server that fails its first request: My Music says so, and Retry brings its library.
        /// </summary>
        [Fact]
        public void RetryAfterAServerFailureShowsItsLibrary()
        {
            using (var program = new KazooProgram(KazooProgram.DataWithHomeLibrary(), "kazoo://open?room=Kitchen&select=music"))
            using (var tab = OnServer(program, "Study Server"))
            {
                tab.PollUntil("There was a problem retrieving your content");
                MusicTests.Click(tab, "Retry");
                MusicTests.ShowLists(tab, "Quiet Rooms");
            }
        }

        /// <summary>
        /// A long album list gets the A-Z index, and a letter scrolls the list to its first album.
        /// </summary>
        [Fact]
        public void ALongAlbumListHasAnIndexThatScrollsToALetter()
        {
            using (var program = new KazooProgram(KazooProgram.DataWithHomeLibrary(), "kazoo://open?room=Kitchen&select=music"))
            using (var tab = OnServer(program, "Jukebox Archive"))
            {
                MusicTests.ShowLists(tab, "Amber Hours", "ohjindexmap");
                var map = tab.Awaiting(() => Regex.Matches(tab.Statements, @"attr\('id',""(c\d+)""\)\.attr\(""data-ohj"",""ohjindexmap""\).*?attr\(""data-index"",""\[([\d, ]*)\]""\)").Last());
                Assert.Equal("0, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 23, 24, 24", map.Groups[2].Value);
                tab.Send(map.Groups[1].Value, "ohjindexchange", "index", "22");
                tab.PollUntil(".data('ohj').scrollToIndex(22);");
            }
        }

        /// <summary>
        /// A tab of aProgram's My Music with aServer chosen once the network has found it.
        /// </summary>
        private static KazooTab OnServer(KazooProgram aProgram, string aServer)
        {
            var tab = aProgram.OpenTab();
            tab.PollUntil(aServer);
            MusicTests.ChooseServer(tab, aServer);
            return tab;
        }
    }
}

using System.Text.RegularExpressions;

using Xunit;

namespace Tests
{
    /// <summary>
    /// Saved playlists (job 20; 19 and 21 were checked in the browser only) in the Kitchen, through the running program.
    /// </summary>
    public class SavedPlaylistTests : IClassFixture<QueueTests.Kitchen>
    {
        private readonly KazooProgram iProgram;

        public SavedPlaylistTests(QueueTests.Kitchen aKitchen)
        {
            iProgram = aKitchen.Program;
        }

        [Fact]
        public void TrackGoesToANewPlaylist()
        {
            using (var tab = Home())
            {
                AddTo(tab, "Station Wire", null, "Commute");
                tab.PollUntil("1 track added to Commute");
            }
        }

        private KazooTab Home()
        {
            var tab = iProgram.OpenTab();
            tab.PollUntil("icon-Home");
            GoHome(tab);
            tab.PollUntil("\"My Playlists\"");
            return tab;
        }

        private static void GoHome(KazooTab aTab)
        {
            aTab.Click(Regex.Match(aTab.Statements, @"\$\('#(c\d+)'\)\.addClass\(""[^""]*icon-Home").Groups[1].Value);
        }

        /// <summary>
        /// Copper Roads' track aTrack, through its actions' Add to..., into aExisting or a new playlist aNew.
        /// </summary>
        private static void AddTo(KazooTab aTab, string aTrack, string aExisting, string aNew)
        {
            GoHome(aTab);
            aTab.Click("My Music");
            // The lists report their size, as the browser's do, until the albums show.
            aTab.PollUntil(s =>
            {
                aTab.ReportLists();
                return s.Contains("Copper Roads");
            });
            aTab.Click("Copper Roads");
            // The browser's dialog reports that it opened.
            var dialogs = Regex.Matches(aTab.PollUntil("'open'"), @"xappforms\.tx\('(c\d+)', 'open'");
            aTab.Send(dialogs[dialogs.Count - 1].Groups[1].Value, "open");
            aTab.ReportLists();
            aTab.PollUntil("Play Later");
            aTab.ReportLists();
            aTab.PollUntil(aTrack);
            // The row's own "more" icon is the first one made after its title.
            int row = int.Parse(aTab.IdOfText(aTrack).Substring(1));
            int more = int.MaxValue;
            foreach (Match m in Regex.Matches(aTab.Statements, @"\$\('#c(\d+)'\)\.addClass\(""[^""]*icon-More"))
            {
                int id = int.Parse(m.Groups[1].Value);
                more = id > row && id < more ? id : more;
            }
            aTab.Click("c" + more);
            aTab.PollUntil("Add to...");
            aTab.Click("Add to...");
            string dialog = aTab.PollUntil("New Playlist");
            if (aExisting != null)
            {
                aTab.Click(Regex.Match(dialog, @"\$\('#(c\d+)'\)\.text\(""" + aExisting + @"""\)").Groups[1].Value);
            }
            else
            {
                aTab.Send(TextBox(aTab, "New Playlist"), "ohjtextboxenter", "value", aNew);
            }
        }

        private static string TextBox(KazooTab aTab, string aPlaceholder)
        {
            var boxes = Regex.Matches(aTab.Statements, @"attr\('id',""(c\d+)""\)\.attr\(""data-ohj"",""ohjtextbox""\)\.attr\(""data-placeholder"",""" + aPlaceholder + @"""");
            return boxes[boxes.Count - 1].Groups[1].Value;
        }
    }
}

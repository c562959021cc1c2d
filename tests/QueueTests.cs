/*
 * Drives the running program through browser tabs and checks the script statements it sends back,
 * which each tab collects as one Statements string. QueueTests shares one program opened on the
 * Kitchen among its three tests. StudyQueueTests starts a new program for every test, because each
 * test changes the Study player's three-track queue. Tests find controls by capturing ids of the
 * form c plus digits from that text, then click them or send them events with values, and wait for
 * the statements they expect. OpenQueue stores the queue list's id and its refresh count, and
 * ShowQueue depends on both, so OpenQueue must run before ShowQueue.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Xunit;

namespace Tests
{
    /// <summary>
    /// Sources (jobs 10-12) in the Kitchen, through the running program.
    /// </summary>
    public class QueueTests : IClassFixture<QueueTests.Kitchen>
    {
        /// <summary>
        /// xUnit makes one Kitchen for the whole class and disposes it after the last test. All
        /// three tests therefore drive the same program and the same player, one after another.
        /// </summary>
        public sealed class Kitchen : System.IDisposable
        {
            /// <summary>
            /// The room query in the start address puts the first tab on the Kitchen, so Home needs
            /// no room choice.
            /// </summary>
            public readonly KazooProgram Program = new KazooProgram(KazooProgram.DataWithHomeLibrary(), "kazoo://?room=Kitchen");

            public void Dispose()
            {
                Program.Dispose();
            }
        }

        private readonly KazooProgram iProgram;

        public QueueTests(Kitchen aKitchen)
        {
            iProgram = aKitchen.Program;
        }

        [Fact]
        public void HomeTileOpensTheRoomsRadio()
        {
            using (var tab = Home())
            {
                tab.Click("Radio");
                // The preset name appears in quotes only once the radio list has been filled, so
                // this wait proves the tile opened the Kitchen's radio.
                tab.PollUntil("\"Harbour Jazz\"");
            }
        }

        [Fact]
        public void InputTileAndInputsScreenSwitchTheSource()
        {
            using (var tab = Home())
            {
                tab.Click("Optical");
                // A .text("Optical") statement means some element now shows Optical as the current
                // source, not just a tile label.
                tab.PollUntil(".text(\"Optical\")");
                tab.Click("Inputs");
                // The Inputs screen is awaited by the quoted TV entry before TV is clicked, since
                // a click needs the control's id to exist first.
                tab.PollUntil("\"TV\"");
                tab.Click("TV");
                tab.PollUntil(".text(\"TV\")");
            }
        }

        [Fact]
        public void RadioPresetPlays()
        {
            using (var tab = Home())
            {
                tab.Click("Radio");
                tab.PollUntil("\"City Classical\"");
                tab.Click("City Classical");
                // The quoted name waited for earlier is a list entry, while this .text form is the
                // now-playing display taking the preset.
                tab.PollUntil(".text(\"City Classical\")");
            }
        }

        private KazooTab Home()
        {
            var tab = iProgram.OpenTab();
            tab.PollUntil("icon-Home");
            // The pattern captures the id from the addClass statement whose class list contains
            // icon-Home. The [^"]* part lets other classes come before it in the same string.
            tab.Click(tab.Find(@"\$\('#(c\d+)'\)\.addClass\(""[^""]*icon-Home"));
            // The home view is taken as open once its My Playlists entry appears.
            tab.PollUntil("\"My Playlists\"");
            return tab;
        }
    }

    /// <summary>
    /// The queue (jobs 13-18) in the Study, whose player holds three tracks: a program for each test, as each
    /// changes the queue.
    /// </summary>
    public class StudyQueueTests : System.IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test and disposes it afterwards, so each test
        /// starts from the Study's own three tracks.
        /// </summary>
        private readonly KazooProgram iProgram = new KazooProgram(KazooProgram.DataWithHomeLibrary("Study"));
        /// <summary>
        /// Id of the queue's list control. OpenQueue sets it, and ShowQueue and Refreshes read it.
        /// </summary>
        private string iList;
        /// <summary>
        /// Number of refresh calls on iList that have already been answered with a scroll to the
        /// top.
        /// </summary>
        private int iRefreshed;

        public void Dispose()
        {
            iProgram.Dispose();
        }

        [Fact]
        public void TheQueueOpensWithItsTracksAndPlaysOne()
        {
            using (var tab = OpenQueue())
            {
                // The title's id is taken before the click, so the wait can name the exact element
                // whose text must become Lanterns.
                string title = tab.IdOfClass("header-nowplaying-title");
                tab.Click("3. Lanterns");
                tab.PollUntil("$('#" + title + "').text(\"Lanterns\")");
            }
        }

        [Fact]
        public void ShuffleAndRepeatAreSetOnThePlayer()
        {
            using (var tab = OpenQueue())
            {
                string shuffle = tab.FindIn(tab.IdOfClass("widget-queue-dialog"), "icon-Shuffle");
                string repeat = tab.FindIn(tab.IdOfClass("widget-queue-dialog"), "icon-Repeat");
                tab.Click(shuffle);
                // The active state shows on the icon's parent element, so each wait looks up the
                // parent of the icon's id.
                tab.PollUntil("$('#" + tab.ParentOf(shuffle) + "').addClass(\"common-text-active\")");
                tab.Click(repeat);
                tab.PollUntil("$('#" + tab.ParentOf(repeat) + "').addClass(\"common-text-active\")");
                tab.Click(shuffle);
                // A second click on Shuffle must remove the active class, so the setting toggles
                // rather than only turning on.
                tab.PollUntil("$('#" + tab.ParentOf(shuffle) + "').removeClass(\"common-text-active\")");
            }
        }

        [Fact]
        public void EditReordersRemovesTheSelectedTrackAndRemovesAll()
        {
            using (var tab = OpenQueue())
            {
                // The badge is read inside the header's queue button, and its text is the number
                // of tracks queued.
                string badge = tab.FindIn(tab.IdOfClass("action-queue"), "badge");
                tab.Click("Edit");
                string row = Draggable(tab, "1. Harbour Lights");
                // The drag starts at posY 0 and moves through 30, 60 and 80, which must carry the
                // first row below both others. The wait then expects Blue Ferry, Lanterns, Harbour
                // Lights.
                tab.Send(row, "dragstart", "posY", "0");
                foreach (string y in new[] { "0", "30", "60", "80" })
                {
                    tab.Send(row, "dragmove", "posY", y);
                }
                tab.Send(row, "dragend");
                ShowQueue(tab, "1. Blue Ferry", "2. Lanterns", "3. Harbour Lights");
                tab.Click("2. Lanterns");
                tab.Click("Remove");
                // With Lanterns removed, the badge falls from 3 to 2 and Harbour Lights is
                // renumbered from 3 to 2.
                ShowQueue(tab, "$('#" + badge + "').text(\"2\")", "2. Harbour Lights");
                tab.Click("Remove All");
                // Remove All leaves the empty-list message and a badge of 0.
                ShowQueue(tab, "(\"Playlist is empty\")", "$('#" + badge + "').text(\"0\")");
            }
        }

        [Fact]
        public void SaveTheQueueAsAPlaylist()
        {
            using (var tab = OpenQueue())
            {
                tab.Click(tab.FindIn(tab.IdOfClass("widget-queue-dialog"), "icon-Save"));
                // The name box has no class to search by, so its id is captured from the chain of
                // attr calls that give it the ohjtextbox role and the Playlist name placeholder.
                string name = tab.Find(@"attr\('id',""(c\d+)""\)\.attr\(""data-ohj"",""ohjtextbox""\)\.attr\(""data-placeholder"",""Playlist name""\)");
                string save = tab.IdOfText("Save");
                // The throttled change event carries the typed name. Save is only clicked after
                // the wait on its enable() call.
                tab.Send(name, "ohjtextboxthrottledchange", "value", "Evening Queue");
                tab.PollUntil("$('#" + save + "').data('ohj').enable()");
                tab.Click(save);
                tab.PollUntil("3 tracks added to Evening Queue");
                // Searches every .dpl2 file under the data folder until one holds the playlist
                // name with Harbour Lights, Blue Ferry and Lanterns in the queue's order.
                SettingsTests.WaitFor(() => Directory.GetFiles(iProgram.DataFolder, "*.dpl2", SearchOption.AllDirectories).Select(File.ReadAllText)
                    .Any(p => p.Contains("\"Evening Queue\"") && p.IndexOf("\"Harbour Lights\"") < p.IndexOf("\"Blue Ferry\"") && p.IndexOf("\"Blue Ferry\"") < p.LastIndexOf("\"Lanterns\"")));
            }
        }

        [Fact]
        public void PlayNowNextAndLaterFromTheTrackActionsQueueTheAlbum()
        {
            using (var tab = iProgram.OpenTab())
            {
                string title = tab.IdOfClass("header-nowplaying-title");
                string badge = tab.FindIn(tab.IdOfClass("action-queue"), "badge");
                tab.Click("My Music");
                MusicTests.Click(tab, "Albums");
                MusicTests.ShowLists(tab, "Second Weather");
                MusicTests.Click(tab, "Second Weather");
                MusicTests.ShowLists(tab, "Fog Line");
                // Only statements after the last ohjdialog was created are searched, so the first
                // disclosure control found belongs to the album view just opened.
                string actions = tab.Awaiting(() => Regex.Matches(tab.Statements.Substring(tab.Statements.LastIndexOf("\"data-ohj\",\"ohjdialog\"")), @"\$\('#(c\d+)'\)\.addClass\(""[^""]*\bdisclosure\b").First().Groups[1].Value);
                foreach (var action in new[] { "Play Now", "Play Next", "Play Later" })
                {
                    // The badge count is read again before each action. Each action must add the
                    // album's three tracks, so a queue of 3 goes to 6, then 9, then 12.
                    int queued = int.Parse(tab.Find(@"\$\('#" + badge + @"'\)\.text\(""(\d+)""\)"));
                    tab.Send(actions, "vclick");
                    tab.PollUntil(action);
                    MusicTests.Click(tab, action);
                    // Both the added-tracks message and the badge's new count must appear before
                    // the next action starts.
                    tab.PollUntil(s => s.Contains(".text(\"3 tracks added to DS\")") && s.Contains("$('#" + badge + "').text(\"" + (queued + 3) + "\")"));
                }
                // Only the title's last text counts, since earlier statements show what played
                // before Play Now.
                tab.PollUntil(s => Regex.Matches(tab.Statements, @"\$\('#" + title + @"'\)\.text\(""([^""]*)""\)").Last().Groups[1].Value == "Rain Study");
                OpenQueue(tab);
                // Each IdOfText call needs a row with that exact text, so Rain Study must stand at
                // positions 2 and 10.
                tab.IdOfText("2. Rain Study");
                tab.IdOfText("10. Rain Study");
            }
        }

        /// <summary>
        /// A tab whose queue is open from the header button, once its badge counts the Study's three tracks,
        /// with its list shown.
        /// </summary>
        private KazooTab OpenQueue()
        {
            var tab = iProgram.OpenTab();
            OpenQueue(tab);
            tab.IdOfText("3. Lanterns");
            return tab;
        }

        /// <summary>
        /// Opens the queue from the header button once its badge counts the tracks, and shows its list.
        /// </summary>
        private void OpenQueue(KazooTab aTab)
        {
            // Waits until the badge shows a number, so the queue's tracks are known before the
            // queue is opened.
            aTab.Find(@"\$\('#" + aTab.FindIn(aTab.IdOfClass("action-queue"), "badge") + @"'\)\.text\(""(\d+)""\)");
            // The current length marks where the opening starts, so ShowList looks only at
            // statements produced after the click.
            int from = aTab.Statements.Length;
            aTab.ClickOpen(aTab.IdOfClass("action-queue"));
            iList = aTab.ShowList(from);
            // The refreshes seen so far are counted as already answered, so ShowQueue scrolls only
            // for later ones.
            iRefreshed = Refreshes(aTab);
        }

        /// <summary>
        /// Waits for all of aTexts, scrolling the queue's list to its top each time it is refreshed, as the
        /// browser does.
        /// </summary>
        private void ShowQueue(KazooTab aTab, params string[] aTexts)
        {
            aTab.PollUntil(s =>
            {
                // Sends one scroll to 0 for every refresh since the last poll and moves iRefreshed
                // up to match, so each refresh gets exactly one scroll.
                for (int refreshes = Refreshes(aTab); iRefreshed < refreshes; iRefreshed++)
                {
                    aTab.Send(iList, "listscroll", "scroll", "0");
                }
                return aTexts.All(s.Contains);
            });
        }

        private int Refreshes(KazooTab aTab)
        {
            // The id and call text contain $, ( and ., so they are escaped to be matched literally
            // and counted.
            return Regex.Matches(aTab.Statements, Regex.Escape("$('#" + iList + "').data('ohj').refresh(")).Count;
        }

        /// <summary>
        /// The row showing aText, which the browser lets the user drag.
        /// </summary>
        private static string Draggable(KazooTab aTab, string aText)
        {
            return aTab.Awaiting(() =>
            {
                string id = aTab.IdOfText(aText);
                // Climbs from the element holding the text to its ancestors until it reaches one
                // the page registered a dragstart handler for. Awaiting runs this again if the ids
                // are not there yet.
                while (!aTab.Statements.Contains("xappforms.tx('" + id + "', 'dragstart'"))
                {
                    id = aTab.ParentOf(id);
                }
                return id;
            });
        }
    }
}

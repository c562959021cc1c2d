/*
 * Checks room choice, standby, now playing, transport, volume and multi-room by driving a tab's
 * controls and reading the results back out of its Statements text. Almost every test first calls
 * Open, which picks a room through Choose. Helpers then find ids by class, or by the nearest
 * ancestor of a shown text (Within, Tile, ClickWithin). Other helpers read the last text, class or
 * icon statement for an id (Text, InStandby, State). A control's state is whatever the last
 * statement about it set, so these helpers take the last match rather than the first. Play must
 * come before any test that steps through tracks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Xunit;

namespace Tests
{
    /// <summary>
    /// Rooms, now playing, transport, volume and multi-room (jobs 1-9, 35-37) through the running program and
    /// the simulated players of stubs/Devices (Study holds a queue of three tracks). Each test has a program of
    /// its own, so no test sees the players as another left them.
    /// </summary>
    public class RoomTests : IDisposable
    {
        /// <summary>
        /// Class shared by every room's standby button. Its buttons are told apart by id, one for
        /// each room.
        /// </summary>
        private const string kStandby = "roomselect-widget-standby-button";
        /// <summary>
        /// Class of the header's middle transport button. Its icon class says whether the player
        /// plays, pauses or stops.
        /// </summary>
        private const string kPlayPause = "common-link icon-Stop header-widget-icon-transport";
        private readonly KazooProgram iProgram;

        public RoomTests()
        {
            iProgram = new KazooProgram();
        }

        public void Dispose()
        {
            iProgram.Dispose();
        }

        [Fact]
        public void ChooseTheRoomInTheHeaderOrOnAMultiroomTileAndItIsSaved()
        {
            using (var tab = Open("Lounge"))
            {
                // Open's choice must be written to the saved options before the room is changed on
                // the Multiroom view.
                Saved("\"kazoo.room\":\"Lounge\"");
                string label = tab.IdOfClass("header-widget-room-text");
                OpenMultiroom(tab);
                // Clicking the header of the Kitchen tile chooses that room, and the header label
                // must follow.
                tab.Click(tab.FindIn(Tile(tab, "Kitchen"), "widget-select-header"));
                tab.PollUntil("$('#" + label + "').text(\"Kitchen\")");
                Saved("\"kazoo.room\":\"Kitchen\"");
            }
        }

        [Fact]
        public void StandbyButtonTurnsOneRoomOffAndOn()
        {
            using (var tab = Open("Study"))
            {
                // The Bathroom's button is found inside the play-info item that shows Bathroom,
                // not by its position.
                string button = tab.FindIn(Within(tab, "Bathroom", "popup-list-playinfo-item"), kStandby);
                // The starting state is not known in advance, so both waits compare against it:
                // the first click must change it and the second must restore it.
                bool before = InStandby(tab, button);
                tab.Click(button);
                tab.PollUntil(s => InStandby(tab, button) != before);
                tab.Click(button);
                tab.PollUntil(s => InStandby(tab, button) == before);
            }
        }

        [Fact]
        public void TurnAllSystemsOffPutsEveryRoomInStandby()
        {
            using (var tab = Open("Study"))
            {
                // Waits until four distinct standby buttons exist, one per room, before collecting
                // them. Collecting them earlier could miss a room.
                tab.PollUntil(s => Regex.Matches(tab.Statements, @"\$\('#(c\d+)'\)\.addClass\(""[^""]*" + kStandby).Select(m => m.Groups[1].Value).Distinct().Count() == 4);
                var buttons = Regex.Matches(tab.Statements, @"\$\('#(c\d+)'\)\.addClass\(""[^""]*" + kStandby).Select(m => m.Groups[1].Value).Distinct().ToList();
                // The first room is switched on first, so that turning all systems off changes at
                // least one room.
                if (InStandby(tab, buttons[0]))
                {
                    tab.Click(buttons[0]);
                    tab.PollUntil(s => !InStandby(tab, buttons[0]));
                }
                tab.Click("Turn all systems off");
                // Every collected button must end with common-text-disabled added.
                tab.PollUntil(s => buttons.All(b => InStandby(tab, b)));
            }
        }

        [Fact]
        public void HeaderShowsArtworkTitleProgressAndTimeOfWhatPlays()
        {
            using (var tab = Open("Study"))
            {
                // The artwork element is the one appended into the header's artwork container.
                // Sending it load makes the page treat the image as loaded.
                string artwork = tab.Find(@"\$\('#" + tab.IdOfClass("header-nowplaying-artwork") + @"'\)\.append\(\$\('#(c\d+)'\)\)");
                tab.Send(artwork, "load");
                Play(tab);
                string time = tab.FindIn(tab.IdOfClass("header-nowplaying-content"), "header-nowplaying-subtitle");
                string progress = tab.IdOfClass("header-nowplaying-progress");
                string title = tab.IdOfClass("header-nowplaying-title");
                // The title must be one of the Study's three tracks and the artwork must come from
                // the loopback library's cover. Progress must be set. At least two different time
                // texts must appear, which shows the time advancing while the track plays.
                tab.PollUntil(s => Regex.IsMatch(tab.Statements, @"\$\('#" + title + @"'\)\.text\(""(Harbour Lights|Blue Ferry|Lanterns)""\)")
                    && Regex.IsMatch(tab.Statements, @"\$\('#" + artwork + @"'\)\.attr\(""src"",""http://127\.0\.0\.1:\d+/library/server-library/0/cover\.jpg""\)")
                    && tab.Statements.Contains("$('#" + progress + "').data('ohj').setProgress(")
                    && Regex.Matches(s, @"\$\('#" + time + @"'\)\.text\(""\d:\d\d / \d:\d\d""\)").Select(m => m.Value).Distinct().Count() > 1);
            }
        }

        [Fact]
        public void NowPlayingViewOpensWithQualityTimeAndUpNextAndCloses()
        {
            using (var tab = Open("Study"))
            {
                Play(tab);
                // Shown only looks at statements after this mark, so texts from before the view
                // opened do not count.
                int from = tab.Statements.Length;
                string full = OpenNowPlaying(tab);
                // Waits for the format line, the artist suffix and a bare m:ss time in the opened
                // view.
                tab.PollUntil(s => Shown(tab, from, "\"flac 44.1 kHz/16 bits") && Shown(tab, from, " - Mira Holt\")") && Regex.IsMatch(tab.Statements.Substring(from), @"text\(""\d:\d\d""\)"));
                tab.Click(tab.FindIn(full, "hide-button"));
                // Closing moves the view back into the xappforms pool.
                tab.PollUntil("$('#xappforms-pool').append($('#" + full + "'))");
                // The closed view's bindings go with it, so after a round trip to another room the
                // header's time still follows the track.
                Choose(tab, "Kitchen");
                Choose(tab, "Study");
                string time = tab.FindIn(tab.IdOfClass("header-nowplaying-content"), "header-nowplaying-subtitle");
                string title = tab.IdOfClass("header-nowplaying-title");
                tab.Click(tab.IdOfClass("common-link icon-Rewind header-widget-icon-transport"));
                tab.Click(tab.IdOfClass("common-link icon-Rewind header-widget-icon-transport"));
                // After two Rewind clicks the title must read Harbour Lights, the Study's first
                // track.
                tab.PollUntil(s => Text(tab, title) == "Harbour Lights");
                tab.Click(tab.IdOfClass("common-link icon-Fast-Forward header-widget-icon-transport"));
                // Text is null until the time has been set, so an empty string stands in for the
                // match. The header time must then show the total 3:18 for the track that Fast
                // Forward moved to.
                tab.PollUntil(s => Regex.IsMatch(Text(tab, time) ?? string.Empty, @"^\d:\d\d / 3:18$"));
            }
        }

        [Fact]
        public void PlayPauseNextAndPreviousDriveThePlayer()
        {
            using (var tab = Open("Study"))
            {
                Play(tab);
                string title = tab.IdOfClass("header-nowplaying-title");
                tab.Click(tab.IdOfClass("common-link icon-Rewind header-widget-icon-transport"));
                tab.Click(tab.IdOfClass("common-link icon-Rewind header-widget-icon-transport"));
                tab.PollUntil(s => Text(tab, title) == "Harbour Lights");
                tab.Click(tab.IdOfClass("common-link icon-Fast-Forward header-widget-icon-transport"));
                tab.PollUntil(s => Text(tab, title) == "Blue Ferry");
                tab.Click(tab.IdOfClass("common-link icon-Rewind header-widget-icon-transport"));
                tab.PollUntil(s => Text(tab, title) == "Harbour Lights");
                // With the player playing, this click must turn the icon to Play, meaning paused.
                // Play then checks that the player can be started again.
                tab.Click(tab.IdOfClass(kPlayPause));
                tab.PollUntil(s => State(tab) == "Play");
                Play(tab);
            }
        }

        [Fact]
        public void SeekingWithTheSliderMovesTheTime()
        {
            using (var tab = Open("Study"))
            {
                Play(tab);
                string full = OpenNowPlaying(tab);
                string time = tab.FindIn(tab.IdOfClass("header-nowplaying-content"), "header-nowplaying-subtitle");
                string ticker = tab.FindIn(full, "nowplaying-full-ticker");
                // Dragging the ticker from 0 to 100 seeks. The header time must then read between
                // 1:40 and 1:49.
                tab.Send(ticker, "ohjdragstart", "value", "0");
                tab.Send(ticker, "ohjdragging", "value", "100");
                tab.Send(ticker, "ohjdragend", "value", "100");
                tab.PollUntil(s => Regex.IsMatch(s, @"\$\('#" + time + @"'\)\.text\(""1:4\d / "));
            }
        }

        [Fact]
        public void UpNextSkipsToTheNextTrack()
        {
            using (var tab = Open("Study"))
            {
                Play(tab);
                string full = OpenNowPlaying(tab);
                string title = tab.IdOfClass("header-nowplaying-title");
                tab.Click(tab.IdOfClass("common-link icon-Rewind header-widget-icon-transport"));
                tab.Click(tab.IdOfClass("common-link icon-Rewind header-widget-icon-transport"));
                tab.PollUntil(s => Text(tab, title) == "Harbour Lights");
                // Up Next is found inside the open now-playing view, so the view must stay open
                // while it is clicked.
                string upNext = tab.FindIn(full, "upnext-widget");
                tab.Click(upNext);
                tab.PollUntil(s => Text(tab, title) == "Blue Ferry");
                // On the last track there is nothing up next.
                tab.Click(upNext);
                tab.PollUntil(s => Text(tab, title) == "Lanterns");
                // Up Next counts as hidden when its last fadeOut comes after its last fadeIn.
                tab.PollUntil(s => tab.Statements.LastIndexOf("$('#" + upNext + "').stop(true,true).fadeOut(") > tab.Statements.LastIndexOf("$('#" + upNext + "').stop(true,true).fadeIn("));
                // With repeat on, Next plays the first track; with shuffle on, the player does not say which.
                string upNextTitle = tab.FindIn(upNext, "upnext-title-widget");
                tab.ClickOpen(tab.IdOfClass("action-queue"));
                tab.Click(tab.FindIn(tab.IdOfClass("widget-queue-dialog"), "icon-Repeat"));
                // Repeat makes Up Next fade in again, showing the first track with its artist.
                tab.PollUntil(s => tab.Statements.LastIndexOf("$('#" + upNext + "').stop(true,true).fadeIn(") > tab.Statements.LastIndexOf("$('#" + upNext + "').stop(true,true).fadeOut(") && Text(tab, upNextTitle) == "Harbour Lights - Mira Holt");
                tab.Click(tab.FindIn(tab.IdOfClass("widget-queue-dialog"), "icon-Shuffle"));
                tab.PollUntil(s => tab.Statements.LastIndexOf("$('#" + upNext + "').stop(true,true).fadeOut(") > tab.Statements.LastIndexOf("$('#" + upNext + "').stop(true,true).fadeIn("));
            }
        }

        [Fact]
        public void VolumeUpDownAndMuteChangeTheRoom()
        {
            using (var tab = Open("Study"))
            {
                string dial = tab.IdOfClass("volumedial");
                string number = tab.FindIn(dial, "volumedial-number");
                tab.PollUntil(s => Regex.IsMatch(tab.Statements, @"\$\('#" + number + @"'\)\.text\(""\d+""\)"));
                // The last number shown is the current volume. At 40, the up button must show 41
                // and the down button 40 again.
                int volume = int.Parse(Regex.Matches(tab.Statements, @"\$\('#" + number + @"'\)\.text\(""(\d+)""\)").Last().Groups[1].Value);
                tab.Send(tab.FindIn(dial, "volumedial-volumeup"), "change");
                tab.PollUntil("$('#" + number + "').text(\"" + (volume + 1) + "\")");
                tab.Send(tab.FindIn(dial, "volumedial-volumedown"), "change");
                tab.PollUntil("$('#" + number + "').text(\"" + volume + "\")");
                // Clicking the number mutes the room, which disables the dial. A second click must
                // enable it again.
                tab.Click(number);
                tab.PollUntil("$('#" + dial + "').addClass(\"widget-volume-disabled\")");
                tab.Click(number);
                tab.PollUntil("$('#" + dial + "').removeClass(\"widget-volume-disabled\")");
            }
        }

        [Fact]
        public void MultiroomShowsATileForEveryRoom()
        {
            using (var tab = Open("Study"))
            {
                OpenMultiroom(tab);
                foreach (var room in new[] { "Bathroom", "Kitchen", "Lounge", "Study" })
                {
                    // Tile waits until the room's tile exists, so the assertion only checks that a
                    // tile was found.
                    Assert.NotNull(Tile(tab, room));
                }
            }
        }

        [Fact]
        public void GroupMakesARoomListenAndTheMasterDialMovesBoth()
        {
            using (var tab = Open("Kitchen"))
            {
                string sending = tab.IdOfClass("header-widget-icon-zone");
                Group(tab, "Kitchen", "Lounge");
                // Once the Kitchen sends to the Lounge, the header's zone icon fades in.
                tab.PollUntil("$('#" + sending + "').stop(true,true).fadeIn(0)");
                string master = tab.IdOfClass("volumedial-master");
                string room = tab.IdOfClass("volumedial-room");
                string number = tab.FindIn(room, "volumedial-number");
                tab.PollUntil(s => Regex.IsMatch(tab.Statements, @"\$\('#" + number + @"'\)\.text\(""\d+""\)"));
                int volume = int.Parse(Regex.Matches(tab.Statements, @"\$\('#" + number + @"'\)\.text\(""(\d+)""\)").Last().Groups[1].Value);
                tab.Send(tab.FindIn(master, "volumedial-volumeup"), "change");
                // Turning up the master dial must raise the room dial by one too, from its last
                // shown number.
                tab.PollUntil("$('#" + number + "').text(\"" + (volume + 1) + "\")");
                ClickWithin(tab, "Lounge", "zone-item-widget");
                // Clicking the Lounge again in the dialog ends the grouping, and the zone icon
                // fades out.
                tab.PollUntil("$('#" + sending + "').stop(true,true).fadeOut(0)");
                // Closed, and Multiroom left, the dialog lets go of the room, which goes when the program stops.
                tab.Send(tab.IdOfClass("roomselect-group-widget"), "close");
                tab.Click(tab.IdOfClass("header-home-icon"));
                tab.PollUntil(".removeClass(\"roomselect-widget-group\")");
            }
            // The program is stopped inside the test so its log can be checked for an unhandled
            // exception raised while the group dialog is let go.
            iProgram.Dispose();
            Assert.DoesNotContain("Unhandled exception", iProgram.Log);
        }

        [Fact]
        public void SatelliteOfTheCurrentRoomShowsInTheHeaderStopsAndPlaysAgain()
        {
            using (var tab = Open("Kitchen"))
            {
                string satellites = tab.IdOfClass("action-zone");
                Group(tab, "Kitchen", "Bathroom");
                tab.PollUntil("$('#" + satellites + "').stop(true,true).fadeIn(0)");
                // With the Bathroom as a satellite, the zone action in the header opens the static
                // zone dialog.
                tab.ClickOpen(satellites, "static-zone-dialog");
                string checkbox = tab.FindIn(tab.IdOfClass("static-zone-dialog"), "widget-select-checkbox");
                ClickWithin(tab, "Bathroom", "zone-widget-select-header");
                // Clicking the Bathroom clears its checkbox and clicking again sets it. Afterwards
                // the header's zone action must still have faded in last.
                tab.PollUntil("$('#" + checkbox + "').removeClass(\"icon-Checkbox-selected\")");
                ClickWithin(tab, "Bathroom", "zone-widget-select-header");
                tab.PollUntil("$('#" + checkbox + "').addClass(\"icon-Checkbox-selected\")");
                Assert.Equal("fadeIn", Regex.Matches(tab.Statements, @"\$\('#" + satellites + @"'\)\.stop\(true,true\)\.(fade\w+)").Last().Groups[1].Value);
            }
        }

        /// <summary>
        /// A tab on aRoom, chosen with the header's room label and the room list.
        /// </summary>
        private KazooTab Open(string aRoom)
        {
            var tab = iProgram.OpenTab();
            // The Multiroom entry showing is taken as the page being ready before Choose opens the
            // room list.
            tab.PollUntil("\"Multiroom\"");
            Choose(tab, aRoom);
            return tab;
        }

        private static void Choose(KazooTab aTab, string aRoom)
        {
            // The browser answers the closing of the room list an earlier choice closed, so the label
            // opens a new list rather than closing that one.
            var closed = Regex.Matches(aTab.Statements, @"\$\('#(c\d+)'\)\.data\('ohj'\)\.close\(\)").LastOrDefault();
            if (closed != null)
            {
                aTab.Send(closed.Groups[1].Value, "close");
            }
            string label = aTab.IdOfClass("header-widget-room-text");
            // Every later wait searches from this mark, so the last choice's label text and
            // close() do not satisfy this choice.
            int from = aTab.Statements.Length;
            aTab.ClickOpen(label, "widget-roomselect-dialog");
            // The room's name must be in the new list before it can be clicked.
            aTab.PollUntil(s => aTab.Statements.IndexOf("(\"" + aRoom + "\")", from) >= 0);
            ClickWithin(aTab, aRoom, "roomselect-widget-text");
            // The choice is done when the label shows the room and a list has been told to close.
            // Choose answers that close the next time it runs.
            aTab.PollUntil(s => aTab.Statements.IndexOf("$('#" + label + "').text(\"" + aRoom + "\")", from) >= 0 && aTab.Statements.IndexOf(".data('ohj').close()", from) >= 0);
        }

        private void Saved(string aOption)
        {
            // Waits until the options file under the data folder's Kazoo folder holds the given
            // JSON fragment.
            SettingsTests.WaitFor(() => File.ReadAllText(Path.Combine(iProgram.DataFolder, "Kazoo", "Options.json")).Contains(aOption));
        }

        private static bool Shown(KazooTab aTab, int aFrom, string aText)
        {
            return aTab.Statements.IndexOf(aText, aFrom) >= 0;
        }

        private static string Text(KazooTab aTab, string aId)
        {
            var last = Regex.Matches(aTab.Statements, @"\$\('#" + aId + @"'\)\.text\(""([^""]*)""\)").LastOrDefault();
            // Null until any text has been set on the id.
            return last == null ? null : last.Groups[1].Value;
        }

        private static bool InStandby(KazooTab aTab, string aButton)
        {
            var last = Regex.Matches(aTab.Statements, @"\$\('#" + aButton + @"'\)\.(add|remove)Class\(""common-text-disabled""\)").LastOrDefault();
            // Only the last add or remove of common-text-disabled counts. A button with neither is
            // taken as on.
            return last != null && last.Groups[1].Value == "add";
        }

        /// <summary>
        /// Play, Pause or Stop: the icon the header's middle transport button shows.
        /// </summary>
        private static string State(KazooTab aTab)
        {
            // Last throws if the button has had no icon class yet, which is why Play waits for one
            // first.
            return Regex.Matches(aTab.Statements, @"\$\('#" + aTab.IdOfClass(kPlayPause) + @"'\)\.addClass\(""icon-(\w+)""\)").Last().Groups[1].Value;
        }

        private static void Play(KazooTab aTab)
        {
            aTab.PollUntil(s => Regex.IsMatch(aTab.Statements, @"\$\('#" + aTab.IdOfClass(kPlayPause) + @"'\)\.addClass\(""icon-"));
            // The icon shows Pause while the player plays, so any other icon calls for a click and
            // a wait for Pause.
            if (State(aTab) != "Pause")
            {
                aTab.Click(aTab.IdOfClass(kPlayPause));
                aTab.PollUntil(s => State(aTab) == "Pause");
            }
        }

        private static string OpenNowPlaying(KazooTab aTab)
        {
            aTab.Click(aTab.IdOfClass("header-nowplaying-container"));
            aTab.PollUntil("nowplaying-full-ticker");
            // The ticker must sit inside the now-playing dialog before that dialog's id is
            // returned.
            aTab.PollUntil(s => aTab.Ancestor(aTab.IdOfClass("nowplaying-full-ticker"), aTab.IdOfClass("nowplaying-dialog")) != null);
            return aTab.IdOfClass("nowplaying-dialog");
        }

        private static void OpenMultiroom(KazooTab aTab)
        {
            aTab.Click(aTab.IdOfClass("header-home-icon"));
            aTab.Click("Multiroom");
            // The Multiroom view is ready once a room tile has been created.
            aTab.PollUntil("roomselect-widget-tile");
        }

        private static string Tile(KazooTab aTab, string aRoom)
        {
            aTab.PollUntil(s => Within(aTab, aRoom, "roomselect-widget-tile") != null);
            // The poll only waits for the tile, and the tile is then looked up once more to return
            // its id.
            return Within(aTab, aRoom, "roomselect-widget-tile");
        }

        /// <summary>
        /// The nearest control with aClass around the last control showing aText that has one; null if none.
        /// </summary>
        private static string Within(KazooTab aTab, string aText, string aClass)
        {
            // Matches are tried newest first, so the returned control goes with the last text
            // shown. aText goes into the pattern unescaped, so it must hold no regex
            // metacharacters.
            return Regex.Matches(aTab.Statements, @"\$\('#(c\d+)'\)\.(?:text|html)\(""" + aText + @"""\)").Reverse()
                .Select(m => aTab.Ancestor(m.Groups[1].Value, aClass)).FirstOrDefault(t => t != null);
        }

        private static void ClickWithin(KazooTab aTab, string aText, string aClass)
        {
            // Waits until such a control exists, then clicks the one found by a fresh lookup.
            aTab.PollUntil(s => Within(aTab, aText, aClass) != null);
            aTab.Click(Within(aTab, aText, aClass));
        }

        /// <summary>
        /// On the Multiroom view: the Group button of aSender's tile, then aListener in the dialog.
        /// </summary>
        private static void Group(KazooTab aTab, string aSender, string aListener)
        {
            OpenMultiroom(aTab);
            // The Group button is the raised button on the sender's tile, and it opens the group
            // dialog where the listener is chosen.
            aTab.ClickOpen(aTab.FindIn(Tile(aTab, aSender), "common-raised-button"), "roomselect-group-widget");
            ClickWithin(aTab, aListener, "zone-item-widget");
        }
    }
}

/*
 * Shares one running program across its tests through a class fixture, whose data folder is given
 * three saved playlist files before the program starts. Each test opens a tab on My Playlists,
 * drives it with clicks and sent control events, waits on the statements the tab receives, and
 * checks the playlist files the program writes. Because the program and its files are shared, each
 * test edits a different playlist. The helpers at the end write files in the shape the program
 * reads: an item with ids, timestamps, a position and a media datum of numbered tags.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Newtonsoft.Json.Linq;

using Xunit;

namespace Tests
{
    /// <summary>
    /// Saved playlists (jobs 19-21) in the Kitchen, through the running program. Its data folder starts
    /// with three saved playlists of Copper Roads tracks, each on its own in the list.
    /// </summary>
    public class SavedPlaylistTests : IClassFixture<SavedPlaylistTests.Kitchen>
    {
        public sealed class Kitchen : IDisposable
        {
            /// <summary>
            /// WithPlaylists runs before the program is constructed, so the files are in place when
            /// it starts.
            /// </summary>
            public readonly KazooProgram Program = new KazooProgram(WithPlaylists(KazooProgram.DataWithHomeLibrary("Kitchen")));

            public void Dispose()
            {
                Program.Dispose();
            }
        }

        private readonly KazooProgram iProgram;

        public SavedPlaylistTests(Kitchen aKitchen)
        {
            iProgram = aKitchen.Program;
        }

        [Fact]
        public void SavedPlaylistPlaysFromItsFirstTrack()
        {
            using (var tab = OpenPlaylist("Evening"))
            {
                string playNow = tab.FirstIn(tab.IdOfClass("album-actions-widget"), "play-now");
                // The play button toggles its disabled class as its state changes; only the last
                // toggle counts, and it must be false before the click.
                tab.PollUntil(s => Regex.Matches(tab.Statements, @"\$\('#" + playNow + @"'\)\.toggleClass\('disabled',(\w+)\)").Last().Groups[1].Value == "false");
                tab.Click(playNow);
                string title = tab.IdOfClass("header-nowplaying-title");
                // Hollow Town is Evening's first track.
                tab.PollUntil("$('#" + title + "').text(\"Hollow Town\")");
            }
        }

        [Fact]
        public void TrackGoesToANewPlaylistThenAnotherLastIntoAPlaylistThatLostTracks()
        {
            using (var tab = OpenPlaylist("Late Set"))
            {
                string view = tab.IdOfClass("view-editable-playlist");
                // Waits until the third row has been shown, so all three tracks are listed before
                // Edit.
                MusicTests.ShowLists(tab, "3. Static Hymn");
                tab.Click(tab.TextIn("Edit", view));
                // The rows to select are those shown in edit mode.
                MusicTests.ShowLists(tab, s => s.Contains("addClass(\"view-playlist-editmode"));
                // Rows are selected by clicking their track container, found from the element
                // holding the numbered title.
                tab.Click(tab.Ancestor(tab.IdOfText("1. Copper Roads"), "view-playlist-track-container"));
                tab.Click(tab.Ancestor(tab.IdOfText("2. Station Wire"), "view-playlist-track-container"));
                tab.Click(tab.TextIn("Remove", view));
                // Removing the first two rows leaves Static Hymn alone in Late Set's file.
                tab.PollUntil(s => Saved(iProgram).Any(p => p.Contains("Late Set") && !p.Contains("Station Wire")));
                OpenAlbum(tab, "Copper Roads", "Station Wire", "Hollow Town");
                AddTo(tab, "Station Wire");
                // The text box is found by its placeholder; entering a name there creates that
                // playlist with the track.
                tab.Send(TextBox(tab, "New Playlist"), "ohjtextboxenter", "value", "Commute");
                tab.PollUntil("1 track added to Commute");
                // Second dialog: this time an existing playlist is picked from it.
                string dialog = AddTo(tab, "Hollow Town");
                tab.Click(tab.TextIn("Late Set", dialog));
                tab.PollUntil("1 track added to Late Set");
                // The added track goes after the one left, so position order gives Static Hymn,
                // Hollow Town.
                tab.PollUntil(s => Saved(iProgram).Any(p => p.Contains("Late Set") && InOrder(p) == "Static Hymn, Hollow Town"));
                // Singleline lets .* cross line breaks in the saved text.
                Assert.Contains(Saved(iProgram), p => Regex.IsMatch(p, "Commute.*Station Wire", RegexOptions.Singleline));
            }
        }

        [Fact]
        public void PlaylistIsRenamedLosesATrackIsReorderedAndDeleted()
        {
            using (var tab = OpenPlaylist("Road Trip"))
            {
                string view = tab.IdOfClass("view-editable-playlist");
                MusicTests.ShowLists(tab, "3. Static Hymn");
                tab.Click(tab.TextIn("Edit", view));
                // A throttled change of the name box renames the playlist, and the saved file must
                // hold the quoted new name.
                tab.Send(TextBox(tab, "Playlist name"), "ohjtextboxthrottledchange", "value", "Long Drive");
                tab.PollUntil(s => Saved(iProgram).Any(p => p.Contains("\"Long Drive\"")));
                tab.Click(tab.Ancestor(tab.IdOfText("2. Station Wire"), "view-playlist-track-container"));
                tab.Click(tab.TextIn("Remove", view));
                tab.PollUntil(s => Saved(iProgram).Any(p => p.Contains("Long Drive") && !p.Contains("Station Wire")));
                // After the removal the rows renumber, so Static Hymn shows as 2.
                MusicTests.ShowLists(tab, s => tab.Statements.Contains(".text(\"2. Static Hymn\")"));
                string first = tab.Ancestor(tab.IdOfText("1. Copper Roads"), "ohjdraggable");
                // Drags the first row from posY 0 down through 400 and 800, then drops it; the
                // saved order must put Copper Roads after Static Hymn.
                tab.Send(first, "dragstart", "posY", "0");
                foreach (string y in new[] { "0", "400", "800" })
                {
                    tab.Send(first, "dragmove", "posY", y);
                }
                tab.Send(first, "dragend");
                tab.PollUntil(s => Saved(iProgram).Any(p => Regex.IsMatch(p, "Long Drive.*Static Hymn.*Copper Roads", RegexOptions.Singleline)));
                tab.Click(tab.TextIn("Delete Playlist", view));
                // The deletion message names the playlist; after it, no saved file mentions it.
                tab.PollUntil("Deleted 'Long Drive'.");
                Assert.DoesNotContain(Saved(iProgram), p => p.Contains("Long Drive"));
            }
        }

        /// <summary>
        /// A tab on My Playlists with aTitle open beside the list.
        /// </summary>
        private KazooTab OpenPlaylist(string aTitle)
        {
            var tab = iProgram.OpenTab();
            tab.Click(tab.IdOfClass("header-home-icon"));
            tab.Click("My Playlists");
            MusicTests.ShowLists(tab, aTitle);
            tab.Click(aTitle);
            // Waits for both the title text and the editable view, so the playlist is open beside
            // the list.
            tab.PollUntil(s => s.Contains(".text(\"" + aTitle + "\")") && s.Contains("view-editable-playlist"));
            return tab;
        }

        /// <summary>
        /// From Home, My Music's dialog of aAlbum, until it shows aTracks.
        /// </summary>
        private static void OpenAlbum(KazooTab aTab, string aAlbum, params string[] aTracks)
        {
            aTab.Click(aTab.IdOfClass("header-home-icon"));
            aTab.Click("My Music");
            MusicTests.ShowLists(aTab, aAlbum);
            MusicTests.Click(aTab, aAlbum);
            MusicTests.ShowLists(aTab, aTracks);
        }

        /// <summary>
        /// Opens aTrack's actions in the album dialog, then Add to...; returns the Add to dialog.
        /// </summary>
        private static string AddTo(KazooTab aTab, string aTrack)
        {
            // The disclosure inside the track's widget-track ancestor opens its actions.
            aTab.Click(aTab.FirstIn(aTab.Ancestor(aTab.IdOfText(aTrack), "widget-track"), "disclosure"));
            aTab.PollUntil("\"Add to...\"");
            aTab.Click("Add to...");
            aTab.PollUntil("\"New Playlist\"");
            return aTab.IdOfClass("widget-addto-dialog");
        }

        private static string TextBox(KazooTab aTab, string aPlaceholder)
        {
            // Control ids are c followed by digits; Last picks the newest matching text box, since
            // statements accumulate over the tab's life.
            return Regex.Matches(aTab.Statements, @"attr\('id',""(c\d+)""\)\.attr\(""data-ohj"",""ohjtextbox""\)\.attr\(""data-placeholder"",""" + aPlaceholder + @"""").Last().Groups[1].Value;
        }

        /// <summary>
        /// The saved playlist files of aProgram, as text.
        /// </summary>
        private static string[] Saved(KazooProgram aProgram)
        {
            return Directory.GetFiles(Folder(aProgram.DataFolder), "*.dpl2").Select(File.ReadAllText).ToArray();
        }

        /// <summary>
        /// The titles of a saved playlist's tracks in the order of their positions.
        /// </summary>
        private static string InOrder(string aPlaylist)
        {
            // Tag 25 is the tag WritePlaylist fills with each track's name; e.g. tracks at
            // position 1 Hollow Town and position 0 Static Hymn give Static Hymn, Hollow Town.
            return string.Join(", ", JObject.Parse(aPlaylist)["Tracks"].OrderBy(t => (int)t["Position"])
                .Select(t => (string)t["MediaDatum"]["Metadata"].First(m => (int)m["Tag"] == 25)["Values"][0]));
        }

        private static string Folder(string aDataFolder)
        {
            // The same folder is used to write the starting files and to read what the program
            // saved.
            return Path.Combine(aDataFolder, "Kazoo", "Data", "peldevio.co.uk.kazoo", "Playlists");
        }

        /// <summary>
        /// Writes three saved playlists of Copper Roads tracks into aDataFolder, in the playlists' file format.
        /// </summary>
        private static string WithPlaylists(string aDataFolder)
        {
            Directory.CreateDirectory(Folder(aDataFolder));
            WritePlaylist(aDataFolder, 0, "Evening", "Hollow Town", "Last Bus Home");
            WritePlaylist(aDataFolder, 1, "Road Trip", "Copper Roads", "Station Wire", "Static Hymn");
            // Road Trip and Late Set hold the same tracks, so two tests can each change one
            // without touching the other's.
            WritePlaylist(aDataFolder, 2, "Late Set", "Copper Roads", "Station Wire", "Static Hymn");
            return aDataFolder;
        }

        private static void WritePlaylist(string aDataFolder, int aPosition, string aTitle, params string[] aTracks)
        {
            // The file is named by this id, and the playlist datum's id embeds it too.
            string id = Guid.NewGuid().ToString();
            // Each track gets a new id, its index as position, an empty datum id and no types;
            // tags 25 and 7 both carry its name.
            var tracks = aTracks.Select((t, i) => Item(Guid.NewGuid().ToString(), i, "", new JArray(),
                Tag(25, t), Tag(2, "The Longhand"), Tag(7, t), Tag(29, "http://127.0.0.1/library/server-library/2/" + i + ".mp3")));
            // The playlist datum has one type and two tags that both carry its title.
            var playlist = Item(id, aPosition, "endpoint://playlists/ePlaylistId/" + id + "?type=ePlaylist", new JArray(38), Tag(41, aTitle), Tag(33, aTitle));
            playlist["Tracks"] = new JArray(tracks);
            File.WriteAllText(Path.Combine(Folder(aDataFolder), id + ".dpl2"), playlist.ToString());
        }

        private static JObject Item(string aId, int aPosition, string aDatumId, JArray aTypes, params JObject[] aTags)
        {
            // Round-trip format, with the same instant for Created and LastModified.
            string now = DateTime.UtcNow.ToString("o");
            return new JObject
            {
                { "Id", aId }, { "UpdateId", Guid.NewGuid().ToString() }, { "Created", now }, { "LastModified", now }, { "Version", "2.0" },
                { "Position", aPosition }, { "MediaDatum", new JObject { { "Id", aDatumId }, { "Types", aTypes }, { "Metadata", new JArray(aTags) } } },
            };
        }

        private static JObject Tag(int aTag, string aValue)
        {
            return new JObject { { "Tag", aTag }, { "Values", new JArray(aValue) } };
        }
    }
}

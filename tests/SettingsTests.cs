/*
 * Drives a running KazooProgram through a tab: tests wait for text in the script statements it
 * emits, send browser events back by control id, and check what was saved in Kazoo/Options.json
 * under the program's data folder. SettingsTests share one program through the class fixture.
 * SettingsStartTests start their own, sometimes two in turn on one folder to see what survives a
 * restart. The static helpers read options, retry conditions, and walk append statements to find
 * containers and clickable controls; StreamingTests reuse them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using Newtonsoft.Json.Linq;

using Xunit;

namespace Tests
{
    /// <summary>
    /// Settings, options kept across a restart, opening at a place, reports and registration, through
    /// the program as it runs (S2-S4, 22, 38-40).
    /// </summary>
    public class SettingsTests : IClassFixture<SettingsTests.Program>
    {
        /// <summary>
        /// xUnit builds this once for the class and disposes it after the class's last test, so
        /// every SettingsTests test talks to the same program.
        /// </summary>
        public class Program : IDisposable
        {
            public readonly KazooProgram Kazoo = new KazooProgram();

            public void Dispose()
            {
                Kazoo.Dispose();
            }
        }

        private readonly KazooProgram iProgram;

        public SettingsTests(Program aProgram)
        {
            iProgram = aProgram.Kazoo;
        }

        [Fact]
        public void SettingsDialogShowsWhatTheRunnerOffersAndTheVersion()
        {
            using (var tab = iProgram.OpenTab())
            {
                tab.PollUntil(s => new[] { "\"Report to Peldevio\"", "\"(Version: 1.0.0)\"", "\"Rescan Network\"", "\"Register your Peldevio Products\"" }.All(s.Contains));
                // Checked only once the other texts have appeared, so the absence is not just an
                // early look.
                Assert.DoesNotContain("\"Check For Updates\"", tab.Statements);
            }
        }

        [Fact]
        public void ChoosingTheOtherMediaServerSavesIt()
        {
            using (var tab = iProgram.OpenTab())
            {
                // Waits for the server dropdown to show its first item and for the saved option to
                // hold server-library, so the change below starts from a known value.
                tab.PollUntil(s => s.Contains("Study Server") && s.Contains(".setValue('0',true)"));
                // The option is stored as a JSON array string; its first element names the server.
                WaitFor(() => (string)JArray.Parse(Option(iProgram.DataFolder, "kazoo.server"))[0] == "server-library");
                string dropdown = tab.Find(@"\$\('#(c\d+)'\)\.data\('ohj'\)\.setItems\(.*Study Server");
                // Acts as the browser choosing item 2; the program answers with setValue('2',true)
                // and then saves the option.
                tab.Send(dropdown, "change", "value", "2", "name", "Study Server");
                tab.PollUntil("$('#" + dropdown + "').data('ohj').setValue('2',true)");
                WaitFor(() => (string)JArray.Parse(Option(iProgram.DataFolder, "kazoo.server"))[0] == "server-study");
            }
        }

        [Fact]
        public void AProblemReportReachesTheReportHandler()
        {
            using (var tab = iProgram.OpenTab())
            {
                tab.PollUntil("\"Report to Peldevio\"");
                tab.Send(tab.IdOfText("Report to Peldevio"), "vclick");
                tab.PollUntil("\"Problem report\"");
                tab.Send(tab.IdOfText("Problem report"), "vclick");
                string form = tab.PollUntil("<textarea id=");
                // Group 1 is the textarea's id; the event carries the report text as the user
                // would type it.
                tab.Send(Regex.Match(form, @"<textarea id='(c\d+)'").Groups[1].Value, "ohjtextareachange", "value", "The queue forgets its order");
                // Walks out from the thanks text to the innermost container that was hidden with
                // fadeOut(0).
                string thanks = tab.Awaiting(() => Ancestors(tab, tab.IdOfText("Your feedback has been sent to Peldevio")).First(id => tab.Statements.Contains("$('#" + id + "').stop(true,true).fadeOut(0)")));
                tab.Send(tab.IdOfText("Report to Peldevio"), "vclick");
                // Opening the report menu again must fade that same container in.
                tab.PollUntil("$('#" + thanks + "').stop(true,true).fadeIn(0)");
            }
        }

        internal static DateTime NextContact(string aFolder)
        {
            // "r" is the RFC 1123 format the options use; AdjustToUniversal gives a UTC time to
            // compare with DateTime.UtcNow.
            return DateTime.ParseExact(Option(aFolder, "kazoo.nextRegistrationContact"), "r", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }

        internal static string Option(string aFolder, string aId)
        {
            // Throws while the file is missing or half written, and the cast gives null for an
            // absent key; WaitFor treats both as not yet.
            return (string)JObject.Parse(File.ReadAllText(Path.Combine(aFolder, "Kazoo", "Options.json")))[aId];
        }

        /// <summary>
        /// Waits for aCondition, which may fail meanwhile (the options file not yet written).
        /// </summary>
        internal static void WaitFor(Func<bool> aCondition)
        {
            // Retries every 200 ms for up to 60 seconds, about 300 checks, before the assertion
            // fails.
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!Holds(aCondition))
            {
                // Reached only after a failed check, so a condition that already holds never
                // sleeps.
                Assert.True(DateTime.UtcNow < deadline, "condition never met");
                Thread.Sleep(200);
            }
        }

        private static bool Holds(Func<bool> aCondition)
        {
            try
            {
                return aCondition();
            }
            catch (Exception)
            {
                // Any exception, such as a parse error or a null from Option, counts as the
                // condition not holding yet.
                return false;
            }
        }

        internal static string IdOfClass(KazooTab aTab, string aClass)
        {
            // Matches an addClass call whose quoted class list contains aClass between word
            // boundaries; Find gives the captured control id.
            return aTab.Find(@"\$\('#(c\d+)'\)\.addClass\(""[^""]*\b" + aClass + @"\b");
        }

        /// <summary>
        /// aId and the controls it was added into, innermost first.
        /// </summary>
        internal static string[] Ancestors(KazooTab aTab, string aId)
        {
            var ids = new System.Collections.Generic.List<string> { aId };
            Match parent;
            // LastOrDefault takes the latest append of the current id; the walk ends once nothing
            // appended it. If c5 went into c3 and c3 into c1, the result is c5, c3, c1.
            while ((parent = Regex.Matches(aTab.Statements, @"\$\('#(c\d+)'\)\.append\(\$\('#" + ids.Last() + @"'\)\)").LastOrDefault()) != null)
            {
                ids.Add(parent.Groups[1].Value);
            }
            return ids.ToArray();
        }

        /// <summary>
        /// The nearest of aId and its ancestors that sends vclick.
        /// </summary>
        internal static string Clickable(KazooTab aTab, string aId)
        {
            // First throws while no ancestor has its vclick wiring yet; the lookup runs inside
            // Awaiting.
            return aTab.Awaiting(() => Ancestors(aTab, aId).First(id => aTab.Statements.Contains("xappforms.tx('" + id + "', 'vclick'")));
        }
    }

    /// <summary>
    /// The tests that need a program of their own: a restart, a start argument, saved options.
    /// </summary>
    public class SettingsStartTests
    {
        [Fact]
        public void OptionsAndTheViewComeBackAfterARestart()
        {
            // Kept outside the first using so the second program can start on the same data after
            // the first is disposed.
            string folder;
            using (var first = new KazooProgram())
            using (var tab = first.OpenTab())
            {
                folder = first.DataFolder;
                tab.PollUntil(s => s.Contains("Study Server") && s.Contains(".setValue('0',true)"));
                string dropdown = tab.Find(@"\$\('#(c\d+)'\)\.data\('ohj'\)\.setItems\(.*Study Server");
                tab.Send(dropdown, "change", "value", "2", "name", "Study Server");
                // Opens the room picker from the header's room text, then picks Lounge and browses
                // My Music to its Genres tab.
                tab.Send(SettingsTests.IdOfClass(tab, "header-widget-room-text"), "vclick");
                tab.PollUntil("widget-roomselect-dialog");
                tab.Send(SettingsTests.IdOfClass(tab, "widget-roomselect-dialog"), "open");
                tab.PollUntil("\"Lounge\"");
                tab.Send(SettingsTests.Clickable(tab, tab.IdOfText("Lounge")), "vclick");
                tab.PollUntil("\"My Music\"");
                tab.Send(SettingsTests.Clickable(tab, tab.IdOfText("My Music")), "vclick");
                tab.Send(SettingsTests.Clickable(tab, tab.IdOfText("Genres")), "vclick");
                // Waits for the view state to be saved before the first program is disposed,
                // otherwise the restart could find nothing.
                SettingsTests.WaitFor(() => SettingsTests.Option(folder, "kazoo.viewstate").Contains("\"BrowseTabName\":\"Genres\""));
            }
            using (var second = new KazooProgram(folder))
            using (var tab = second.OpenTab())
            {
                // After the restart the room reads Lounge and the dropdown is back on item 2.
                tab.PollUntil(s => s.Contains(".text(\"Lounge\")") && s.Contains(".setValue('2',true)"));
                // Some control holding "Genres" must also have been given common-text-active, that
                // is, shown as the chosen tab.
                tab.PollUntil(s => Regex.Matches(tab.Statements, @"\$\('#(c\d+)'\)\.html\(""Genres""\)").Any(m => tab.Statements.Contains("$('#" + m.Groups[1].Value + "').addClass(\"common-text-active\")")));
            }
        }

        [Fact]
        public void TheSearchTabChosenComesBackAfterARestart()
        {
            string folder;
            using (var first = new KazooProgram(KazooProgram.DataWithHomeLibrary("Kitchen")))
            using (var tab = first.OpenTab())
            {
                folder = first.DataFolder;
                // Searching and choosing Albums here must save Albums as the search tab.
                SearchTidal(tab, "mara");
                tab.Click(tab.Find(@"\$\('#(c\d+)'\)\.html\(""Albums <small>"));
                SettingsTests.WaitFor(() => SettingsTests.Option(folder, "kazoo.viewstate").Contains("\"SearchTabName\":\"Albums\""));
            }
            using (var second = new KazooProgram(folder))
            using (var tab = second.OpenTab())
            {
                // Albums, where artists come first.
                StreamingTests.AlbumsChosen(tab, SearchTidal(tab, "mar"));
            }
        }

        /// <summary>
        /// From Home, logs in to Tidal and searches it for aText until the results have loaded; returns where
        /// the search began.
        /// </summary>
        private static int SearchTidal(KazooTab aTab, string aText)
        {
            // Starts from Home so the Tidal tile is present; the offset returned lets AlbumsChosen
            // look only at tabs made by that search.
            aTab.Click(aTab.IdOfClass("header-home-icon"));
            StreamingTests.Login(aTab, "Tidal", "alice@example.com");
            aTab.PollUntil("Staff Picks");
            return StreamingTests.Search(aTab, StreamingTests.Created(aTab, 0, "ohjtextbox\").attr(\"data-placeholder\",\"Find Music on Tidal"), aText);
        }

        [Fact]
        public void AKazooUrlOpensTheRoomSourceAndPlaceItNames()
        {
            // No folder, only a start argument naming room, source, location and view.
            using (var program = new KazooProgram(null, "kazoo://open?room=Kitchen&select=music&location=Artists&view=fullscreenheaderinfo"))
            using (var tab = program.OpenTab())
            {
                tab.PollUntil(s => s.Contains(".text(\"Kitchen\")") && s.Contains("nowplaying-dialog"));
                tab.PollUntil(s => Regex.Matches(tab.Statements, @"\$\('#(c\d+)'\)\.html\(""Artists""\)").Any(m => tab.Statements.Contains("$('#" + m.Groups[1].Value + "').addClass(\"common-text-active\")")));
                // Opening by argument also saves the room as the current one.
                SettingsTests.WaitFor(() => SettingsTests.Option(program.DataFolder, "kazoo.room") == "Kitchen");
            }
        }

        [Fact]
        public void AnOverdueRegistrationPromptsAndRemindMeLaterPutsItOff()
        {
            string folder = Directory.CreateTempSubdirectory("kazoo-").FullName;
            Directory.CreateDirectory(Path.Combine(folder, "Kazoo"));
            // Writes a next contact one day in the past, in the format NextContact reads, so
            // registration is overdue as soon as the program starts.
            File.WriteAllText(Path.Combine(folder, "Kazoo", "Options.json"), new JObject { { "kazoo.nextRegistrationContact", DateTime.UtcNow.AddDays(-1).ToString("r") } }.ToString());
            using (var program = new KazooProgram(folder))
            using (var tab = program.OpenTab())
            {
                // WaitFor does not poll the tab itself, so the condition polls before each look
                // for the registration frame's source.
                SettingsTests.WaitFor(() => { tab.Poll(); return tab.Statements.Contains("[0].src = \"http://www.registrations.example/register?"); });
                Assert.Contains("sn=100-0001", tab.Statements);
                // Closing the registration view acts as Remind Me Later.
                tab.Send(SettingsTests.IdOfClass(tab, "view-registration"), "close");
                // The next contact must move to more than six days from now.
                SettingsTests.WaitFor(() => SettingsTests.NextContact(folder) > DateTime.UtcNow.AddDays(6));
            }
        }
    }
}

using System.Text.RegularExpressions;

using Xunit;

namespace Tests
{
    /// <summary>
    /// Sources (jobs 10-12) in the Kitchen, through the running program.
    /// </summary>
    public class QueueTests : IClassFixture<QueueTests.Kitchen>
    {
        public sealed class Kitchen : System.IDisposable
        {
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
                tab.PollUntil("\"Harbour Jazz\"");
            }
        }

        [Fact]
        public void InputTileAndInputsScreenSwitchTheSource()
        {
            using (var tab = Home())
            {
                tab.Click("Optical");
                tab.PollUntil(".text(\"Optical\")");
                tab.Click("Inputs");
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
                tab.PollUntil(".text(\"City Classical\")");
            }
        }

        private KazooTab Home()
        {
            var tab = iProgram.OpenTab();
            tab.PollUntil("icon-Home");
            tab.Click(tab.Find(@"\$\('#(c\d+)'\)\.addClass\(""[^""]*icon-Home"));
            tab.PollUntil("\"My Playlists\"");
            return tab;
        }
    }
}

using System.Net.Http;

using Xunit;

namespace Tests
{
    /// <summary>
    /// The program as a user starts it (S1): the URL it prints, the page a browser gets there, and a tab.
    /// </summary>
    public class AppTests
    {
        [Fact]
        public void StartServesTheAppPageAndATabGetsTheHomeScreen()
        {
            using (var program = new KazooProgram())
            using (var client = new HttpClient(new HttpClientHandler { UseProxy = false }))
            {
                Assert.Contains("browser=desktop", client.GetStringAsync(program.Url).Result);
                string index = client.GetStringAsync(program.Url + "?browser=desktop&frame=false").Result;
                Assert.True(index.IndexOf("xappforms.js") < index.IndexOf("ohj.ui.js"));
                Assert.Contains("css/main.css", index);
                using (var tab = program.OpenTab())
                {
                    tab.PollUntil(s => s.Contains("\"Multiroom\"") && s.Contains("\"Settings\""));
                }
            }
        }
    }
}

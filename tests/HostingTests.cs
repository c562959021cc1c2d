/*
 * Hosts a small standalone app in a console framework runner subclass that records the URL it
 * would open, then drives the runner's HTTP server with a plain client. Each test gets a new data
 * folder, named in XDG_DATA_HOME before the runner is built, that holds the app's style sheet. The
 * app builds a container and a label for each tab and keeps the container as Root so tests can
 * address events to it. The injector counts refreshes and the runner counts opens. The tests cover
 * the tab lifecycle over HTTP, the index page's script and style sheet order, conditional resource
 * requests, refresh, and an option kept across runners.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;

using CyreTro.Org;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using CyreTro.Runner.Framework;
using CyreTro.Runner.Platform;
using Xunit;
using HttpClient = System.Net.Http.HttpClient;

namespace Tests
{
    /// <summary>
    /// The app these tests run: a page with a container and a label; a click on the container
    /// changes the label. It keeps one option through the runner.
    /// </summary>
    public class HostingTestApp : IAppFactoryStandalone, IXappForms, IXappFormsTab, IApp
    {
        /// <summary>
        /// Passed to the runner's Helper; the option test builds its apps with an id of its own.
        /// </summary>
        private readonly string iLegacyAppId;
        private readonly string iFiles;

        public HostingTestApp(string aLegacyAppId, string aFiles)
        {
            iLegacyAppId = aLegacyAppId;
            iFiles = aFiles;
        }

        /// <summary>
        /// Null until the runner is assigned, which creates it.
        /// </summary>
        public Option Option { get; private set; }
        public IContainerControl Root { get; private set; }

        public IAppVersion Version { get { return new AppVersion(1, 2, 3); } }
        public string Name { get { return "Hosting test"; } }
        public string Info { get { return Name; } }
        public string Url { get { return null; } }
        public string Artwork { get { return null; } }
        public string ManufacturerName { get { return null; } }
        public string ManufacturerInfo { get { return null; } }
        public string ManufacturerUrl { get { return null; } }
        public string ManufacturerArtwork { get { return null; } }
        public string LegacyAppId { get { return iLegacyAppId; } }
        public EReleaseQuality BuildQuality { get { return EReleaseQuality.ERelease; } }
        public string AdditionalLogs { get { return string.Empty; } }

        public IPlatformRunner Runner
        {
            set
            {
                Option = new OptionString("test.option", "Test", string.Empty, "default");
                // Adding the option to the runner is what lets its value be stored and read back
                // by a later runner for the same app id.
                value.AddOption(Option);
            }
        }

        public IApp Create(IAppHandler aHandler)
        {
            // The style sheet registered here is expected last in the index page, after the core
            // and JModule sheets.
            aHandler.RegisterXapp(this, "css/app.css", new JModule("cyretro.org.j", aHandler.AppRoot));
            return this;
        }

        public IRunnerOptions CreateRunnerOptions(IConfigurationManager aConfigurationManager)
        {
            return new DefaultRunnerOptions { DesktopOptions = { DefaultDimensions = { DefaultSize = new Size(800, 600) } } };
        }

        public ISupportStandalone CreateSupport(IWatchableThread aWatchableThread, IHelper aHelper, ISupportHandler aHandler)
        {
            return new SupportBasic(aWatchableThread, aHandler, 0, aHelper.Log);
        }

        public IViewAutoUpdate CreateViewAutoUpdate(IHelper aHelper)
        {
            return null;
        }

        public IEnumerable<Injector> CreateDeviceInjectors(IFramework aFramework, ohLog.ILog aLog)
        {
            // Returns the same instance exposed by Injector, so tests can see the runner's refresh
            // calls.
            return new Injector[] { Injector };
        }

        public HostingTestInjector Injector { get; } = new HostingTestInjector();

        public bool RequiresUser { get { return false; } }

        public IXappResource GetResource(ILri aLri)
        {
            // Builds a new folder resource over iFiles on each call, mapping .css to text/css; the
            // app's resource requests are looked up here.
            return new ResourceFolder(new Dictionary<string, string> { { ".css", "text/css" } }, new[] { iFiles }).GetResource(aLri);
        }

        public IXappFormsTab CreateTab(IXappFormsTabHandler aHandler)
        {
            // Kept so tests can send a click to the container's id.
            Root = aHandler.CreateContainer();
            ILabelControl label = aHandler.CreateLabel("before");
            Root.Add(label);
            Root.Click += (s, e) => label.Text = "clicked";
            aHandler.SetRoot(Root);
            return this;
        }

        public void Suspend()
        {
        }

        public void Resume()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Finds no devices; counts the times it is asked to look again.
    /// </summary>
    public class HostingTestInjector : Injector
    {
        public int Refreshes { get; private set; }

        public override void Refresh()
        {
            Refreshes++;
        }

        public override void Dispose()
        {
        }
    }

    /// <summary>
    /// The console runner, keeping the URL it prints.
    /// </summary>
    public class HostingTestRunner : FrameworkRunnerConsole
    {
        /// <summary>
        /// The Helper gets the app's legacy id, a version string and default paths for the app.
        /// </summary>
        public HostingTestRunner(HostingTestApp aApp)
            : base(new Helper(aApp.LegacyAppId, "1.2.3", new SystemInfo(), new PlatformPathsDefault(aApp)), aApp)
        {
        }

        public string Uri { get; private set; }
        public int Opened { get; private set; }

        /// <summary>
        /// Records the URL instead of opening it; the fixture reads Uri right after construction,
        /// so the base runner has already opened once by then.
        /// </summary>
        public override void Open(string aUri)
        {
            Uri = aUri;
            Opened++;
        }
    }

    /// <summary>
    /// Runners start servers and threads, and set XDG_DATA_HOME: these tests run alone.
    /// </summary>
    [CollectionDefinition("Hosting", DisableParallelization = true)]
    public class HostingCollection
    {
    }

    [Collection("Hosting")]
    public class HostingTests : IDisposable
    {
        private readonly string iData;
        private readonly HostingTestApp iApp;
        private readonly HostingTestRunner iRunner;
        private readonly HttpClient iClient;

        public HostingTests()
        {
            iData = Directory.CreateTempSubdirectory().FullName;
            // Set before the runner is built, so what the runner stores lands in this folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", iData);
            Directory.CreateDirectory(Path.Combine(iData, "files", "css"));
            File.WriteAllText(Path.Combine(iData, "files", "css", "app.css"), "body { }");
            iApp = new HostingTestApp("HostingTest", Path.Combine(iData, "files"));
            iRunner = new HostingTestRunner(iApp);
            // No proxy, so requests to the local server go straight to it.
            iClient = new HttpClient(new HttpClientHandler { UseProxy = false });
            iClient.BaseAddress = new Uri(iRunner.Uri);
        }

        public void Dispose()
        {
            iClient.Dispose();
            iRunner.Dispose();
        }

        private string Get(string aUri)
        {
            // Blocks on the task; GetStringAsync throws for a non-success status, which is why the
            // 404 check uses GetAsync.
            return iClient.GetStringAsync(aUri).Result;
        }

        private HttpResponseMessage Post(string aUri, string aBody)
        {
            return iClient.PostAsync(aUri, new StringContent(aBody)).Result;
        }

        [Fact]
        public void TabCreatedPolledSentAndDestroyed()
        {
            // The create reply carries the new tab's number in a JSON id field; the regex captures
            // its digits, e.g. "id": 3 gives 3.
            string tab = Regex.Match(Get("/create/tests.hostingtestapp"), "\"id\"\\s*:\\s*(\\d+)").Groups[1].Value;
            // The first poll returns the statements that built the tab, including the label's
            // initial text.
            Assert.Contains("before", Get("/poll/" + tab));

            // The same event shape the page sends: control id, event name and empty props; the
            // doubled braces are literal in string.Format.
            string click = string.Format("{{\"id\":\"{0}\",\"event\":\"click\",\"props\":[]}}", iApp.Root.Id);
            Assert.Equal(HttpStatusCode.OK, Post("/send/" + tab, click).StatusCode);
            Assert.Contains("clicked", Get("/poll/" + tab));

            Assert.Equal(HttpStatusCode.OK, Post("/destroy/" + tab, string.Empty).StatusCode);
            // After destroy the tab is gone, and polling it answers 404.
            Assert.Equal(HttpStatusCode.NotFound, iClient.GetAsync("/poll/" + tab).Result.StatusCode);
        }

        [Fact]
        public void DetectionPageThenIndexWithCoreThenModuleFilesThenAppStyleSheet()
        {
            // The bare URL serves a detection page that links back with browser and frame
            // parameters.
            Assert.Contains("browser=desktop&frame=", Get(iRunner.Uri));

            string index = Get(iRunner.Uri + "?browser=desktop&frame=false");
            // Separate module instances, with empty paths and no control handler, built only to
            // read the script and style sheet lists their HTML handlers hold after Initialise.
            Module j = new JModule("cyretro.org.j", string.Empty);
            Module coreModule = new CoreModule(string.Empty, null);
            var module = new XappFormsHtmlHandler(j);
            var core = new XappFormsHtmlHandler(coreModule);
            j.Initialise(module, null);
            coreModule.Initialise(core, null);
            // The JModule's files are served under the app's path and the core module's under the
            // system path.
            string app = "/res/module/app/tests.hostingtestapp/cyretro.org.j/";
            string system = "/res/module/system/cyretro.org/";

            var scripts = Regex.Matches(index, "<script[^>]* src=\"([^\"]+)\"").Select(m => m.Groups[1].Value);
            // Core scripts come first, then the JModule's, each with its prefix and in list order.
            Assert.Equal(core.BodyScripts.Select(s => system + s).Concat(module.BodyScripts.Select(s => app + s)), scripts);
            var sheets = Regex.Matches(index, "<link[^>]* href=\"([^\"]+)\"").Select(m => m.Groups[1].Value);
            // Style sheets follow the same order, then the app's sheet without a prefix.
            Assert.Equal(core.StyleSheets.Select(s => system + s).Concat(module.StyleSheets.Select(s => app + s)).Concat(new[] { "css/app.css" }), sheets);
        }

        [Fact]
        public void ResourceNotModifiedSinceItsLastModifiedGets304()
        {
            var first = iClient.GetAsync("/res/tests.hostingtestapp/css/app.css").Result;
            Assert.Equal("body { }", first.Content.ReadAsStringAsync().Result);

            var request = new HttpRequestMessage(HttpMethod.Get, "/res/tests.hostingtestapp/css/app.css");
            // Echoing the first reply's Last-Modified as If-Modified-Since asks for the file only
            // if it changed, and it has not.
            request.Headers.IfModifiedSince = first.Content.Headers.LastModified;
            Assert.Equal(HttpStatusCode.NotModified, iClient.SendAsync(request).Result.StatusCode);
        }

        [Fact]
        public void RefreshRescansTheNetworkAndLeavesThePage()
        {
            // Refresh asks the injector to rescan once, while the count of opens stays at the one
            // from construction.
            iRunner.Refresh();
            Assert.Equal(1, iApp.Injector.Refreshes);
            Assert.Equal(1, iRunner.Opened);
        }

        [Fact]
        public void OptionSetThroughTheRunnerSurvivesANewRunner()
        {
            // Built with the other id; its data still lives under iData through XDG_DATA_HOME.
            var app = new HostingTestApp("HostingTestOptions", iData);
            using (var runner = new HostingTestRunner(app))
            {
                // The option is changed on the runner's thread, and disposing the runner ends that
                // runner before the second is built.
                runner.WatchableThread.Execute(() => app.Option.Set("changed"));
            }

            var again = new HostingTestApp("HostingTestOptions", iData);
            using (var runner = new HostingTestRunner(again))
            {
                // The new runner creates a fresh option when it is assigned, and its value comes
                // from what the first runner stored.
                Assert.Equal("changed", again.Option.Value);
            }
        }
    }
}

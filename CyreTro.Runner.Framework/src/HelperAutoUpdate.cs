using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using HttpClient = System.Net.Http.HttpClient;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// A release in the update feed: its version, quality, platform and where its installer is.
    /// </summary>
    public class AutoUpdateRelease
    {
        public AutoUpdateRelease(Version aVersion, EReleaseQuality aQuality, EUpdatePlatform aPlatform, string aUri)
        {
            Version = aVersion;
            Quality = aQuality;
            Platform = aPlatform;
            Uri = aUri;
        }

        public Version Version { get; private set; }
        public EReleaseQuality Quality { get; private set; }
        public EUpdatePlatform Platform { get; private set; }
        public string Uri { get; private set; }
    }

    /// <summary>
    /// Reads the update feed once started, every check interval after that and on CheckForUpdates, and
    /// offers the view the newest release for its platform that is newer than the running version and
    /// of the build's quality or better (beta releases too while BetaUpdates is on).
    /// The feed is JSON: {"releases":[{"version":"1.2.0","quality":"beta","platform":"windows","uri":"..."}]}.
    /// </summary>
    public class HelperAutoUpdate : IDisposable
    {
        private const string kUpdatesFolder = "Updates";

        private readonly IInvoker iInvoker;
        private readonly EReleaseQuality iBuildQuality;
        private readonly IViewAutoUpdate iView;
        private readonly EUpdatePlatform iPlatform;
        private readonly string iFeedLocation;
        private readonly TimeSpan iCheckInterval;
        private readonly Version iVersion;
        private readonly string iUserDataPath;
        private readonly ohLog.ILog iLog;
        private readonly HttpClient iClient;
        private readonly Timer iTimer;

        public HelperAutoUpdate(IWatchableThread aWatchableThread, IHelper aHelper, IInvoker aInvoker, EReleaseQuality aBuildQuality, IViewAutoUpdate aView, EUpdatePlatform aPlatform,
                                string aFeedLocation, TimeSpan aCheckInterval, string aProduct, string aVersion, string aUserDataPath, ohLog.ILog aLog)
        {
            iInvoker = aInvoker;
            iBuildQuality = aBuildQuality;
            iView = aView;
            iPlatform = aPlatform;
            iFeedLocation = aFeedLocation;
            iCheckInterval = aCheckInterval;
            iVersion = Version.Parse(aVersion);
            iUserDataPath = aUserDataPath;
            iLog = aLog;
            iClient = new HttpClient();
            iClient.DefaultRequestHeaders.UserAgent.TryParseAdd(aProduct.Replace(' ', '-') + "/" + aVersion);
            iTimer = new Timer(s => Check(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public bool BetaUpdates { get; set; }

        /// <summary>
        /// Checks now and then every check interval.
        /// </summary>
        public void Start()
        {
            iTimer.Change(TimeSpan.Zero, iCheckInterval);
        }

        public void CheckForUpdates()
        {
            Task.Run(() => Check());
        }

        /// <summary>
        /// Reads the feed and offers the view the release found; returns it, or null when there is
        /// none or the feed cannot be read.
        /// </summary>
        public AutoUpdateRelease Check()
        {
            AutoUpdateRelease newest;
            try
            {
                EReleaseQuality lowest = BetaUpdates && iBuildQuality > EReleaseQuality.EBeta ? EReleaseQuality.EBeta : iBuildQuality;
                newest = Releases(iClient.GetStringAsync(iFeedLocation).Result)
                    .Where(r => r.Platform == iPlatform && r.Quality >= lowest && r.Version > iVersion)
                    .OrderByDescending(r => r.Version)
                    .FirstOrDefault();
            }
            catch (Exception e)
            {
                iLog.Write("Update check at {0} failed: {1}", iFeedLocation, e.Message);
                return null;
            }
            if (newest != null)
            {
                iInvoker.BeginInvoke(new Action(() => iView.UpdateAvailable(newest, () => Install(newest))));
            }
            return newest;
        }

        /// <summary>
        /// Downloads the release's installer into the user data folder and starts it.
        /// </summary>
        private bool Install(AutoUpdateRelease aRelease)
        {
            try
            {
                string folder = Path.Combine(iUserDataPath, kUpdatesFolder);
                Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, Path.GetFileName(new Uri(aRelease.Uri).AbsolutePath));
                File.WriteAllBytes(file, iClient.GetByteArrayAsync(aRelease.Uri).Result);
                Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
                return true;
            }
            catch (Exception e)
            {
                iLog.Write("Update {0} from {1} failed: {2}", aRelease.Version, aRelease.Uri, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The feed's releases whose version, quality and platform are known.
        /// </summary>
        private static List<AutoUpdateRelease> Releases(string aFeed)
        {
            var releases = new List<AutoUpdateRelease>();
            using (JsonDocument feed = JsonDocument.Parse(aFeed))
            {
                foreach (JsonElement r in feed.RootElement.GetProperty("releases").EnumerateArray())
                {
                    Version version;
                    EReleaseQuality quality;
                    EUpdatePlatform platform;
                    if (Version.TryParse(r.GetProperty("version").GetString(), out version)
                        && Enum.TryParse("E" + r.GetProperty("quality").GetString(), true, out quality)
                        && Enum.TryParse(r.GetProperty("platform").GetString(), true, out platform))
                    {
                        releases.Add(new AutoUpdateRelease(version, quality, platform, r.GetProperty("uri").GetString()));
                    }
                }
            }
            return releases;
        }

        public void Dispose()
        {
            iTimer.Dispose();
            iClient.Dispose();
        }
    }
}

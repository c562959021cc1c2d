/*
 * Each case builds a HelperAutoUpdate with a view that records what is offered and an invoker that
 * runs delegates at once, runs one check against the feed and compares the recorded offers. The
 * test points HttpClient's default proxy at WebRequest's default proxy while it runs and puts the
 * old one back afterwards, so other tests see no change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using CyreTro.Runner.Framework;
using Xunit;
using WebRequest = System.Net.WebRequest;

namespace Tests
{
    /// <summary>
    /// The update check of the Windows runner, reading the services stand-in's feed through its proxy.
    /// </summary>
    public class AutoUpdateTests : IClassFixture<ServicesStandIn>
    {
        private const string kFeed = "http://updates.vendor.example/applications/kazoo/updates.json";

        private class View : IViewAutoUpdate
        {
            /// <summary>
            /// Entries look like "1.1.0 ERelease": version, a space and quality.
            /// </summary>
            public readonly List<string> Offered = new List<string>();

            public void UpdateAvailable(AutoUpdateRelease aRelease, Func<bool> aInstall)
            {
                // aInstall is never called, so an offer is only recorded and nothing is installed.
                Offered.Add(aRelease.Version + " " + aRelease.Quality);
            }
        }

        private class Invoker : IInvoker
        {
            public bool InvokeRequired
            {
                // Tells callers that no thread switch is needed.
                get { return false; }
            }

            public void BeginInvoke(Delegate aDelegate, params object[] aArgs)
            {
                // Runs the delegate at once on the calling thread.
                aDelegate.DynamicInvoke(aArgs);
            }

            public bool TryBeginInvoke(Delegate aDelegate, params object[] aArgs)
            {
                // Returns false without running the delegate.
                return false;
            }
        }

        private static List<string> Offered(string aRunningVersion, bool aBetaUpdates)
        {
            var view = new View();
            // Disposed right after the check, so offers are read from the view after the helper is
            // gone.
            using (var helper = new HelperAutoUpdate(null, null, new Invoker(), EReleaseQuality.ERelease, view, EUpdatePlatform.Windows, kFeed, TimeSpan.FromHours(1),
                                                     "Kazoo", aRunningVersion, Path.GetTempPath(), UserLog.Instance))
            {
                helper.BetaUpdates = aBetaUpdates;
                helper.Check();
            }
            return view.Offered;
        }

        [Fact]
        public void OffersTheNewestReleaseForItsPlatformAndQuality()
        {
            var proxy = HttpClient.DefaultProxy;
            // Restored in the finally block even when an assertion fails.
            HttpClient.DefaultProxy = WebRequest.DefaultWebProxy;
            try
            {
                // At 1.0.0 with betas off only release 1.1.0 is offered; with betas on the newer
                // beta 1.2.0 is offered instead; at 1.1.0 with betas off nothing is offered.
                Assert.Equal(new[] { "1.1.0 ERelease" }, Offered("1.0.0", false));
                Assert.Equal(new[] { "1.2.0 EBeta" }, Offered("1.0.0", true));
                Assert.Empty(Offered("1.1.0", false));
            }
            finally
            {
                HttpClient.DefaultProxy = proxy;
            }
        }
    }
}

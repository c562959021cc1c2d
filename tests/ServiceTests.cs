/*
 * Runs the program's streaming-service and biography clients against stubs/Services, a local
 * process started once for the test class. The tests check browsing, search, favourites, logging
 * in again and error replies. ServicesStandIn starts that process, sends web requests through it
 * as a proxy, and makes REST clients that trust the CA it writes. ServiceTests builds each
 * service's endpoint factory on a WatchableThread, opens a session, and reads whole results
 * through Request. Calls into endpoints, sessions and queries go through iThread, by On or
 * Execute. Results come back through TaskCompletionSource objects, waited on for at most 20
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WebProxy = System.Net.WebProxy;
using WebRequest = System.Net.WebRequest;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using Peldevio.Kazoo.Info;
using Peldevio.Kazoo.Info.LastFm;
using RestSharp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts stubs/Services on loopback and sends the program's web requests through it, as the
    /// proxy settings of the environment would. Its CA is trusted by the REST clients made here:
    /// .NET reads SSL_CERT_FILE only when the process starts.
    /// </summary>
    public class ServicesStandIn : IDisposable
    {
        private readonly Process iProcess;
        private readonly X509Certificate2 iCa;

        public ServicesStandIn()
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            // Climbs from the test binaries until it reaches the directory that holds
            // stubs/Services.
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs", "Services")))
            {
                root = root.Parent;
            }
            // The base directory ends in a framework folder such as bin/Debug/net10.0, so its
            // parent's name (Debug here) picks the stub build of the same configuration.
            var config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            // A new file name on each start keeps test runs from reading one another's CA.
            var caFile = Path.Combine(Path.GetTempPath(), "services-ca-" + Guid.NewGuid() + ".pem");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            // Port 0 lets the system pick a free port, and the stub reports the address it got in
            // its "listening " line.
            foreach (var arg in new[] { Path.Combine(root.FullName, "stubs", "Services", "bin", config, "net10.0", "Services.dll"), "--port", "0", "--ca", caFile })
            {
                start.ArgumentList.Add(arg);
            }
            iProcess = Process.Start(start);
            string line;
            // Reads the stub's output until it reports its address, so no request is sent before
            // it listens.
            while (!(line = iProcess.StandardOutput.ReadLine()).StartsWith("listening "))
            {
            }
            // Every WebRequest made without its own proxy now goes through the stub, except
            // requests to local addresses.
            WebRequest.DefaultWebProxy = new WebProxy("http://" + line.Substring("listening ".Length)) { BypassProxyOnLocal = true };
            iCa = X509CertificateLoader.LoadCertificateFromFile(caFile);
            // The CA has been read into memory, so the file is no longer needed.
            File.Delete(caFile);
        }

        public IRestApi CreateRestApi(string aBaseUri, ohLog.ILog aLog)
        {
            var client = new RestClient(aBaseUri);
            client.RemoteCertificateValidationCallback = (s, aCertificate, c, aErrors) =>
            {
                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                    chain.ChainPolicy.CustomTrustStore.Add(iCa);
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    // Any policy error other than a chain error rejects the certificate. A chain
                    // error is accepted only if the chain builds to the stub's CA alone, without
                    // checking revocation.
                    return (aErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.None && chain.Build(new X509Certificate2(aCertificate));
                }
            };
            return new RestApi(client, aLog);
        }

        public void Dispose()
        {
            // Ends the stub process and waits for it, so no stub process outlives the test class.
            iProcess.Kill();
            iProcess.WaitForExit();
        }
    }

    public class ServiceTests : IClassFixture<ServicesStandIn>, IDisposable
    {
        private const int kTimeout = 20000;

        /// <summary>
        /// The player's account for a service: Login and ReLogin hand out the tokens given, in turn.
        /// </summary>
        private class Account : ICredentialsSubscription, ICredentials
        {
            /// <summary>
            /// Tokens still to hand out. The last one stays in the queue.
            /// </summary>
            private readonly Queue<string> iTokens;

            public Account(IWatchableThread aThread, string aData, params string[] aTokens)
            {
                Data = aData;
                iTokens = new Queue<string>(aTokens);
                // The account publishes itself as its own credentials on the test thread.
                Credentials = new Watchable<ICredentials>(aThread, "account", this);
            }

            /// <summary>
            /// Counted by Login and ReLogin, so tests can check how many times the service's client
            /// signed in.
            /// </summary>
            public int Logins;
            public int ReLogins;
            public bool Available { get { return true; } }
            public string Data { get; private set; }
            public bool Enabled { get { return true; } }
            public bool Password { get { return true; } }
            public string Status { get { return string.Empty; } }
            public string Username { get { return "listener"; } }
            public IWatchable<ICredentials> Credentials { get; private set; }
            public void Set(string aUser, string aPassword) { }
            public void SetEnabled(bool aValue) { }
            public Task Clear() { return Task.CompletedTask; }
            public Task<string> Login() { Logins++; return Task.FromResult(NextToken()); }
            public Task<string> ReLogin() { ReLogins++; return Task.FromResult(NextToken()); }
            /// <summary>
            /// Dequeues while more than one token remains, then repeats the last one. With tokens a
            /// and b, Login gives a and every later call gives b. With no tokens, any login throws
            /// InvalidOperationException from Peek.
            /// </summary>
            private string NextToken() { return iTokens.Count > 1 ? iTokens.Dequeue() : iTokens.Peek(); }
            public void Dispose() { }
        }

        private class RecordingLog : ohLog.ILog
        {
            public readonly List<string> Lines = new List<string>();
            /// <summary>
            /// Writes come from the clients' threads, so Lines is locked here and wherever it is
            /// read.
            /// </summary>
            public void Write(string aMessage) { lock (Lines) { Lines.Add(aMessage); } }
            public void Write(string aFormat, params object[] aArgs) { Write(string.Format(aFormat, aArgs)); }
        }

        private readonly ServicesStandIn iStandIn;
        private readonly WatchableThread iThread = new WatchableThread(e => { });
        private readonly TagManager iTags = new TagManager();
        private readonly RecordingLog iLog = new RecordingLog();

        public ServiceTests(ServicesStandIn aStandIn)
        {
            iStandIn = aStandIn;
        }

        private T On<T>(Func<T> aFunc)
        {
            T result = default(T);
            // Runs aFunc on iThread and returns the value it set there.
            iThread.Execute(() => result = aFunc());
            return result;
        }

        private static T Wait<T>(Task<T> aTask)
        {
            // Fails with "timed out" after 20 seconds. Result rethrows a fault inside an
            // AggregateException.
            Assert.True(aTask.Wait(kTimeout), "timed out");
            return aTask.Result;
        }

        private void WaitUntil(Func<bool> aCondition)
        {
            // The condition is evaluated on iThread each time SpinUntil checks it.
            Assert.True(SpinWait.SpinUntil(() => On(aCondition), kTimeout), "timed out");
        }

        private IProxyMediaEndpoint CreateEndpoint(IStreamingServiceMediaEndpointFactory aFactory)
        {
            var created = new TaskCompletionSource<IProxyMediaEndpoint>();
            // The factory reports success and failure through callbacks, which settle the task.
            aFactory.Create(CancellationToken.None, e => created.SetResult(e), e => created.SetException(e));
            return Wait(created.Task);
        }

        private IMediaEndpointSession CreateSession(IProxyMediaEndpoint aEndpoint)
        {
            var created = new TaskCompletionSource<IMediaEndpointSession>();
            iThread.Execute(() => aEndpoint.CreateSession("test", s => created.SetResult(s)));
            return Wait(created.Task);
        }

        /// <summary>
        /// Runs one request on the session and reads all of its result.
        /// </summary>
        private List<IMediaDatum> Request(IMediaEndpointSession aSession, Action<Action> aRequest)
        {
            var read = new TaskCompletionSource<List<IMediaDatum>>();
            iThread.Execute(() =>
            {
                // Errors are hooked up before the request, so a failed request faults the task
                // instead of leaving it waiting. TrySet keeps only the first outcome.
                aSession.Error = e => read.TrySetException(new Exception(e.ToString()));
                // Once the request completes, its snapshot is read from 0 through Total, so every
                // item is returned.
                aRequest(() => aSession.Snapshot.Read(0, aSession.Snapshot.Total, CancellationToken.None, f => read.TrySetResult(f.Data.ToList())));
            });
            return Wait(read.Task);
        }

        private string Title(IMediaDatum aDatum)
        {
            // Data with any Type entry are containers and use the container title tag. Other data
            // are tracks and use the audio title.
            var tag = aDatum.Type.Any() ? iTags.Container.Title : iTags.Audio.Title;
            return aDatum[tag].Value;
        }

        private IMediaDatum Find(IEnumerable<IMediaDatum> aData, string aTitle)
        {
            // Single fails the test unless exactly one item has the title.
            return aData.Single(d => Title(d) == aTitle);
        }

        /// <summary>
        /// Favourites aDatum, then unfavourites it; each time the endpoint's favourites, read back
        /// from the service (aReread), follow.
        /// </summary>
        private void FavouriteThenUnfavourite(IProxyMediaEndpoint aEndpoint, Func<IMediaDatum> aReread)
        {
            var favourites = (IMediaEndpointFavourites)aEndpoint;
            // Favourites and then unfavourites. Before each toggle the item must be favouritable
            // and not already in the target state.
            foreach (var state in new[] { true, false })
            {
                var datum = aReread();
                Assert.True(On(() => favourites.CanFavourite(datum)));
                Assert.NotEqual(state, On(() => favourites.IsFavourited(datum)));
                var toggled = new TaskCompletionSource<bool>();
                iThread.Execute(() => favourites.ToggleFavourited(datum, state, () => toggled.SetResult(true)));
                Wait(toggled.Task);
                var stopwatch = Stopwatch.StartNew();
                // After the toggle reports done, a fresh item is read every 100 ms until the
                // service reports the new state or the time limit fails the test.
                while (!IsFavourited(favourites, aReread(), state))
                {
                    Assert.True(stopwatch.ElapsedMilliseconds < kTimeout, "timed out");
                    Thread.Sleep(100);
                }
            }
        }

        private bool IsFavourited(IMediaEndpointFavourites aFavourites, IMediaDatum aDatum, bool aState)
        {
            return On(() => aFavourites.IsFavourited(aDatum)) == aState;
        }

        [Fact]
        public void QobuzBrowsesSearchesAndFavourites()
        {
            var account = new Account(iThread, "app-100", "token-1");
            var restApi = iStandIn.CreateRestApi(CyreTro.Qobuz.QobuzSessionOptions.kDefaultBaseUri, iLog);
            var localisation = new CyreTro.Qobuz.MediaEndpoint.Localisation("Artists", "Albums", "Playlists", "Tracks", "Favourite Artists", "Favourite Albums", "Favourite Playlists", "Favourite Tracks", "Purchased Albums", "Purchased Tracks", "My Playlists");
            var endpoint = CreateEndpoint(On(() => new CyreTro.Qobuz.MediaEndpoint.QobuzMediaEndpointFactory(
                new CyreTro.Qobuz.MediaEndpoint.QobuzCredentialsServiceAuthenticator(iThread, restApi, account), iTags, iThread, localisation, iLog, restApi, new CyreTro.Qobuz.QobuzSessionOptions(account.Data))));
            var session = CreateSession(endpoint);

            // Listing the realm gives the top-level browse entries, among them New Releases.
            var discover = Request(session, c => session.List(iTags.System.Realm, c));
            var newReleases = Request(session, c => session.Browse(Find(discover, "New Releases"), c));
            Assert.Equal(new[] { "Weather Systems", "Arc Lights", "Tidewater", "Hollow Ridge" }, newReleases.Select(Title));
            var tracks = Request(session, c => session.Browse(newReleases[0], c));
            // The first track of the first new release must carry its Qobuz track URI.
            Assert.Equal("qobuz://track?trackId=20901", tracks[0][iTags.Audio.Uri].Value);

            Func<IMediaDatum> nightTram = () => Find(Request(session, c => session.Match(iTags.Audio.Album, "night", c)), "Night Tram");
            FavouriteThenUnfavourite(endpoint, nightTram);
            // Browsing, search and both favourite changes must all be done on a single login.
            Assert.Equal(1, account.Logins);

            iThread.Execute(() => { session.Dispose(); endpoint.Dispose(); });
        }

        [Fact]
        public void QobuzRejectedTokenLeadsToOneLoginAgain()
        {
            var account = new Account(iThread, "app-100", "token-2");
            var restApi = iStandIn.CreateRestApi(CyreTro.Qobuz.QobuzSessionOptions.kDefaultBaseUri, iLog);
            var authenticator = On(() => new CyreTro.Qobuz.MediaEndpoint.QobuzCredentialsServiceAuthenticator(iThread, restApi, account));
            // Starting with an expired token makes the first request be rejected, so the client
            // has to get token-2 through the authenticator.
            var expired = new CyreTro.Qobuz.QobuzCredentials { IsAuthenticated = true, UserAuthToken = "expired-1" };
            var client = new CyreTro.Qobuz.QobuzClient(new CyreTro.Qobuz.QobuzSession(restApi, account.Data, expired, authenticator));

            var favourites = Wait(client.GetUserFavouriteAlbums(null, CancellationToken.None));
            var read = new TaskCompletionSource<string>();
            // The third callback is given an empty action, so only the data and error callbacks
            // settle the task.
            favourites.Read(0, favourites.Total, CancellationToken.None, f => read.SetResult(f.Data.Single().Title), e => read.SetException(e), () => { });
            Assert.Equal("Preludes for a Cold Room", Wait(read.Task));
            // The rejection must lead to exactly one login or re-login, not to a repeated cycle.
            Assert.Equal(1, account.Logins + account.ReLogins);
            client.Dispose();
        }

        [Fact]
        public void TidalBrowsesSearchesAndFavourites()
        {
            var account = new Account(iThread, "GB", "session-1");
            var options = new CyreTro.Tidal.TidalSessionOptions("application-token", "install-1");
            var restApi = iStandIn.CreateRestApi(options.BaseUri, iLog);
            var localisation = new CyreTro.Tidal.MediaEndpoint.Localisation("Artists", "Albums", "Playlists", "Tracks", "Favourite Artists", "Favourite Albums", "Favourite Playlists", "Favourite Tracks", "My Playlists");
            var endpoint = CreateEndpoint(On(() => new CyreTro.Tidal.MediaEndpoint.TidalMediaEndpointFactory(
                new CyreTro.Tidal.MediaEndpoint.TidalCredentialsServiceAuthenticator(iThread, restApi, account), iTags, iThread, localisation, iLog, restApi, options)));
            var session = CreateSession(endpoint);

            var featured = Request(session, c => session.List(iTags.System.Realm, c));
            var feeds = Request(session, c => session.Browse(Find(featured, "Albums"), c));
            var staffPicks = Request(session, c => session.Browse(Find(feeds, "Staff Picks"), c));
            Assert.Equal(new[] { "Night Tram", "Hollow Ridge", "Tidewater" }, staffPicks.Select(Title));
            var tracks = Request(session, c => session.Browse(staffPicks[0], c));
            // The first track of the first staff pick must carry its Tidal track URI.
            Assert.Equal("tidal://track?trackId=20101", tracks[0][iTags.Audio.Uri].Value);

            Func<IMediaDatum> weatherSystems = () => Find(Request(session, c => session.Match(iTags.Audio.Album, "weather", c)), "Weather Systems");
            FavouriteThenUnfavourite(endpoint, weatherSystems);

            iThread.Execute(() => { session.Dispose(); endpoint.Dispose(); });
        }

        [Fact]
        public void TuneInBrowsesSearchesAndFavourites()
        {
            // TuneIn's account is built with no tokens, so it hands out none.
            var account = new Account(iThread, "partner-100");
            var options = new CyreTro.TuneIn.TuneInSessionOptions(string.Empty);
            var restApi = iStandIn.CreateRestApi(options.BaseUri, iLog);
            var endpoint = (CyreTro.TuneIn.MediaEndpoint.ITuneInEndpoint)CreateEndpoint(On(() => new CyreTro.TuneIn.MediaEndpoint.TuneInMediaEndpointFactory(
                new CyreTro.TuneIn.MediaEndpoint.TuneInCredentialsServiceAuthenticator(iThread, account), iTags, iThread, iLog, restApi, options)));
            var session = CreateSession(endpoint);

            // Browsing with no item gives the home entries, where Local Radio is found.
            var home = Request(session, c => session.Browse(null, c));
            var local = Request(session, c => session.Browse(Find(home, "Local Radio"), c));
            var stations = Request(session, c => session.Browse(Find(local, "Stations"), c));
            Assert.Contains("Harbour Jazz FM", stations.Select(Title));

            Func<IMediaDatum> ridgeRadio = () => Find(Request(session, c => session.Match(iTags.System.Path, "ridge", c)), "Ridge Radio");
            // The password must be verified and set before favourites are changed.
            Assert.True(endpoint.Verify("secret"));
            endpoint.Password = "secret";
            FavouriteThenUnfavourite(endpoint, ridgeRadio);

            iThread.Execute(() => { session.Dispose(); endpoint.Dispose(); });
        }

        [Fact]
        public void LastFmGivesTheBiography()
        {
            var query = On(() => new LastFmDataSource(iThread, iLog, "lastfm-key").GetArtistBiography("Mara Quell"));
            // The biography is complete or failed once it leaves eInProgress. The profile image
            // must then be complete too.
            WaitUntil(() => query.Biography.Value.State != EQueryState.eInProgress);
            Assert.StartsWith("Mara Quell is a jazz pianist", On(() => query.Biography.Value.Result.Text));
            Assert.Equal(EQueryState.eComplete, On(() => query.ProfileImage.Value.State));
            iThread.Execute(query.Dispose);
        }

        [Fact]
        public void LastFmErrorReplyFailsTheQuery()
        {
            var query = On(() => new LastFmDataSource(iThread, iLog, "expired-key").GetArtistBiography("Mara Quell"));
            WaitUntil(() => query.Biography.Value.State != EQueryState.eInProgress);
            // A service error reply must fail the query and write the error code to the log, which
            // is read under its lock.
            Assert.Equal(EQueryState.eFailed, On(() => query.Biography.Value.State));
            lock (iLog.Lines)
            {
                Assert.Contains(iLog.Lines, l => l.Contains("last.fm request failed: eInvalidAPIKey"));
            }
            iThread.Execute(query.Dispose);
        }

        public void Dispose()
        {
            // Stops the test thread after each test. The stub process stays up until the class
            // fixture is disposed.
            iThread.Dispose();
        }
    }
}

/*
 * Builds the device topology over simulated devices on one watchable thread. Through the house and
 * media objects, it checks rooms, the queue, transport, volume, inputs, listening, media browsing,
 * radio and sign-in. Every framework call goes through On, which runs it on that thread.
 * Asynchronous operations go through Call, which starts them there and blocks the test thread
 * until their callback arrives. xUnit creates a new instance per test, so each test gets a fresh
 * stack from the constructor, and Dispose tears it down in the reverse order of building. WaitFor
 * polls conditions on the thread, because watchable values change only as the simulated devices
 * report back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using ohLog;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The house and rooms over the simulated devices, wired as the framework wires them: the
    /// injectors feed the topology network, the six layers build the rooms, the house uses them.
    /// </summary>
    public class TopologyTests : IDisposable
    {
        private readonly WatchableThread iThread;
        private readonly TopologyNetwork iNetwork;
        /// <summary>
        /// Disposed in array order: the outermost layer first and the network last, the reverse of
        /// construction.
        /// </summary>
        private readonly IDisposable[] iLayers;
        private readonly Topology5 iTopology5;
        private readonly List<Injector> iInjectors;
        /// <summary>
        /// Every device an injector reports, kept even after removal so a test can add it back to
        /// the network.
        /// </summary>
        private readonly List<IInjectorDevice> iDevices;
        private readonly StandardHouse iHouse;
        private readonly StandardMedia iMedia;
        private readonly ITagManager iTags;

        public TopologyTests()
        {
            ILog log = new Log(new LogConsoleAppender());
            iThread = new WatchableThread(e => Console.Error.WriteLine(e));
            iNetwork = new TopologyNetwork(iThread, log);
            var t1 = new Topology1(iNetwork, log);
            var t2 = new Topology2(t1, log);
            var t3 = new Topology3(t2, log);
            var t4 = new Topology4(t3, log);
            iTopology5 = new Topology5(t4, log);
            var t6 = new Topology6(iTopology5, log);
            iLayers = new IDisposable[] { t6, iTopology5, t4, t3, t2, t1, iNetwork };
            iDevices = new List<IInjectorDevice>();
            // Injectors add devices through this delegate, which records each one before handing
            // it to the network. Removal goes straight to the network.
            Action<IInjectorDevice> add = d => { iDevices.Add(d); iNetwork.Add(d); };
            iInjectors = new List<Injector>
            {
                new InjectorProduct(add, iNetwork.Remove, log),
                new InjectorSender(add, iNetwork.Remove, log),
                new InjectorContentDirectory(add, iNetwork.Remove, log)
            };
            iTags = iTopology5.Network.TagManager;
            // Built on the watchable thread, like every other framework call here.
            iHouse = On(() => new StandardHouse(iTopology5.Network, t6.Rooms, log));
            iMedia = On(() => new StandardMedia(iTopology5.Network, log));
            // Setup waits until all four simulated rooms are available and a music endpoint
            // exists, so every test starts with a complete house.
            WaitFor(() => iHouse.RoomsAvailable.Values.Count() == 4 && iMedia.MusicEndpoints.Values.Any());
        }

        public void Dispose()
        {
            // House and media are disposed on the thread first. Then the injectors stop reporting
            // devices, then the layers go from the top down, and the thread goes last.
            On(() => iMedia.Dispose());
            On(() => iHouse.Dispose());
            foreach (var injector in iInjectors)
            {
                injector.Dispose();
            }
            foreach (var layer in iLayers)
            {
                layer.Dispose();
            }
            iThread.Dispose();
        }

        private T On<T>(Func<T> aFunc)
        {
            T result = default(T);
            // The result is read once Execute returns, so this relies on Execute having run aFunc
            // before it returns.
            iThread.Execute(() => result = aFunc());
            return result;
        }

        private void On(Action aAction)
        {
            iThread.Execute(aAction);
        }

        private void WaitFor(Func<bool> aCondition)
        {
            var end = DateTime.UtcNow.AddSeconds(10);
            // The condition itself runs on the watchable thread, for up to ten seconds in 20 ms
            // steps.
            while (!On(aCondition))
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(20);
            }
        }

        private IStandardRoom Room(string aName)
        {
            // First throws if no available room has that name, as after its device is removed.
            return On(() => iHouse.RoomsAvailable.Values.First(r => r.Name == aName));
        }

        /// <summary>
        /// Starts an operation on the watchable thread and waits for it to call back.
        /// </summary>
        private T Call<T>(Action<Action<T>> aStart)
        {
            // The callback completes this task from the watchable thread while the test thread
            // waits up to ten seconds. A missing callback fails the test instead of hanging it.
            var done = new TaskCompletionSource<T>();
            On(() => aStart(done.SetResult));
            Assert.True(done.Task.Wait(10000), "no callback");
            return done.Task.Result;
        }

        private string[] Read<T>(IWatchableSnapshot<T> aSnapshot, uint aIndex, uint aCount, Func<T, IMediaMetadata> aMetadata, ITag aTag)
        {
            var fragment = Call<IWatchableFragment<T>>(done => aSnapshot.Read(aIndex, aCount, done));
            // The fragment must start where it was asked. Its Data may be shorter than aCount when
            // the range runs past the end.
            Assert.Equal(aIndex, fragment.Index);
            // Each item's metadata value for aTag, such as its title.
            return fragment.Data.Select(d => aMetadata(d)[aTag].Value).ToArray();
        }

        private string[] Titles(IWatchableSnapshot<IMediaDatum> aSnapshot, uint aIndex, uint aCount)
        {
            return Read(aSnapshot, aIndex, aCount, d => d, iTags.Container.Title);
        }

        private string[] Queue(StandardRoomWatcherMusic aMusic)
        {
            // Reads the whole queue: Total items from index 0.
            var snapshot = On(() => aMusic.Snapshot.Value);
            return Read(snapshot, 0, snapshot.Total, p => p.Metadata, iTags.Audio.Title);
        }

        private IProxyMediaEndpoint Endpoint()
        {
            // Single fails the test unless exactly one music endpoint has that name.
            return On(() => iMedia.MusicEndpoints.Values.Single(e => e.Name == "Home Library"));
        }

        private IMediaEndpointSession Session()
        {
            return Call<IMediaEndpointSession>(done => Endpoint().CreateSession("test", done));
        }

        private IWatchableSnapshot<IMediaDatum> Request(IMediaEndpointSession aSession, Action<Action> aRequest)
        {
            // The request's completion callback is wrapped as a bool so Call can wait on it. The
            // session's snapshot is read only after the request completes.
            Call<bool>(done => aRequest(() => done(true)));
            return On(() => aSession.Snapshot);
        }

        [Fact]
        public void RoomsAppearSortedAndGo()
        {
            // Rooms come sorted by name.
            Assert.Equal(new[] { "Bathroom", "Kitchen", "Lounge", "Study" }, On(() => iHouse.Rooms.Values.Select(r => r.Name).ToArray()));
            Assert.True(On(() => iHouse.HasMultiroom.Value));
            var study = Room("Study");
            var gone = false;
            // Join's callback marks when this room object goes away.
            On(() => study.Join(() => gone = true));
            // Removes the study player's device from the network, so its room should leave.
            iNetwork.Remove(iDevices.First(d => d.Udn == "player-study"));
            WaitFor(() => gone && !iHouse.RoomsAvailable.Values.Any(r => r.Name == "Study"));
            // Registrations drop to three once the study player is gone.
            Assert.Equal(3, On(() => iHouse.Registrations.Value.Count()));
            // The device kept in iDevices is added again, and the room must come back.
            iNetwork.Add(iDevices.First(d => d.Udn == "player-study"));
            WaitFor(() => iHouse.Rooms.Values.Any(r => r.Name == "Study"));
        }

        [Fact]
        public void QueueTakesAnAlbumThenDeletesAndMoves()
        {
            var music = On(() => new StandardRoomWatcherMusic(Room("Kitchen"), null));
            var writer = On(() => new StandardPlaylistWriter(iTopology5.Network, iTags, music));
            var session = Session();
            var albums = Request(session, done => session.List(iTags.Audio.Album, done));
            // The second album in the list, which holds four tracks.
            var album = Call<IWatchableFragment<IMediaDatum>>(done => albums.Read(1, 1, done)).Data.Single();
            // PlayLater reports through its callback how many tracks were added. The predicate
            // accepts every datum, and errors are ignored.
            Assert.Equal(4, Call<int>(done => writer.PlayLater(Endpoint(), new[] { album }, d => true, done, e => { })));
            WaitFor(() => music.Snapshot.Value.Total == 4);
            Assert.Equal(new[] { "Harbour Lights", "Blue Ferry", "Lanterns", "Night Tide" }, Queue(music));

            // Presets are read once, before any change, so their identifiers name the original
            // items: index 3 is Night Tide and index 1 is Blue Ferry.
            var presets = Call<IWatchableFragment<IMediaPreset>>(done => music.Snapshot.Value.Read(0, 4, done)).Data.ToArray();
            // Reorder with null first puts Night Tide at the front, giving Night Tide, Harbour
            // Lights, Blue Ferry, Lanterns. Deleting Blue Ferry then leaves the three titles
            // checked below.
            On(() => writer.Reorder(null, new[] { Tuple.Create(presets[3].CreateIdentifier(), presets[3].Metadata) }));
            On(() => writer.Delete(new[] { presets[1].CreateIdentifier() }));
            WaitFor(() => music.Snapshot.Value.Total == 3);
            Assert.Equal(new[] { "Night Tide", "Harbour Lights", "Lanterns" }, Queue(music));
            On(() => writer.DeleteAll());
            WaitFor(() => music.Snapshot.Value.Total == 0);
        }

        [Fact]
        public void TransportPlaysTheQueueWithTicking()
        {
            var room = Room("Lounge");
            var music = On(() => new StandardRoomWatcherMusic(room, null));
            var writer = On(() => new StandardPlaylistWriter(iTopology5.Network, iTags, music));
            var session = Session();
            // Matches titles starting with harbour, and the first two results are queued.
            var tracks = Request(session, done => session.Match(iTags.Audio.Title, "harbour*", done));
            var data = Call<IWatchableFragment<IMediaDatum>>(done => tracks.Read(0, 2, done)).Data.ToArray();
            Assert.Equal(2, Call<int>(done => writer.PlayLater(Endpoint(), data, d => true, done, e => { })));
            var controller = On(() => room.CreateController());
            var info = On(() => room.CreateInfoController());
            var time = On(() => room.CreateTimeController());
            On(() => controller.Play());
            // Play must reach transport state Playing at queue index 0.
            WaitFor(() => controller.TransportState.Value == "Playing" && music.InfoCurrentIndex.Value == 0);
            On(() => controller.Next());
            // Next moves to index 1, and the info controller's title must match the second queued
            // datum.
            WaitFor(() => music.InfoCurrentIndex.Value == 1 && info.Metadata.Value.Metadata[iTags.Audio.Title].Value == data[1][iTags.Audio.Title].Value);
            // Time counts up while playing, so at least one second must be reported.
            WaitFor(() => time.Seconds.Value >= 1);
            On(() => controller.Pause());
            WaitFor(() => controller.TransportState.Value == "Paused");
        }

        [Fact]
        public void VolumeStopsAtTheLimitAndMutes()
        {
            var volume = On(() => Room("Lounge").CreateVolumeController());
            // Twenty increments, after which the volume must settle at the limit of 60 and not
            // above it. Mute is set afterwards.
            for (int i = 0; i < 20; i++)
            {
                On(() => volume.VolumeInc());
            }
            On(() => volume.SetMute(true));
            WaitFor(() => volume.Mute.Value && volume.Volume.Value == 60);
            Assert.Equal(60u, On(() => volume.VolumeLimit.Value));
        }

        [Fact]
        public void InputPresetSelectsTheSource()
        {
            var room = Room("Kitchen");
            var external = On(() => new StandardRoomWatcherExternalWithDiscNetAuxAndUpnpAv(room, null));
            var controller = On(() => room.CreateController());
            var info = On(() => room.CreateInfoController());
            // Reading ten from index 0 yields only the two unconfigured inputs.
            Assert.Equal(new[] { "TV", "Balanced" }, Read(On(() => external.Unconfigured.Value), 0, 10, p => p.Metadata, iTags.Audio.Title));
            // The first configured input, and playing it selects the analog Turntable channel.
            var turntable = Call<IWatchableFragment<IMediaPreset>>(done => external.Configured.Value.Read(0, 1, done)).Data.Single();
            On(() => turntable.Play());
            WaitFor(() => info.Channel.Value.Type == "Analog" && info.Channel.Value.Name == "Turntable");
            // This input gives the controller no source control.
            Assert.False(On(() => controller.HasSourceControl.Value));
        }

        [Fact]
        public void RoomListensToAnotherAndStops()
        {
            var kitchen = Room("Kitchen");
            var bathroom = Room("Bathroom");
            // Bathroom joins kitchen as a listener.
            On(() => bathroom.ListenTo(kitchen));
            WaitFor(() => kitchen.ZoneSender.Value.Listeners.Values.Contains(bathroom));
            Assert.Equal(kitchen, On(() => bathroom.ZoneReceiver.Value.ZoneSender.Room));
            Assert.Contains(bathroom, On(() => kitchen.Satellites.Values.ToArray()));
            // A listening room becomes a satellite of the sender and leaves the house's Rooms
            // list.
            Assert.DoesNotContain(bathroom, On(() => iHouse.Rooms.Values.ToArray()));
            var controller = On(() => bathroom.CreateController());
            WaitFor(() => controller.HasSourceControl.Value);
            // Stopping in the listening room ends it: kitchen has no listeners and bathroom's
            // receiver has no sender, yet bathroom stays a satellite.
            On(() => controller.Stop());
            WaitFor(() => !kitchen.ZoneSender.Value.HasListeners.Value);
            Assert.Null(On(() => bathroom.ZoneReceiver.Value.ZoneSender));
            Assert.Contains(bathroom, On(() => kitchen.Satellites.Values.ToArray()));
        }

        [Fact]
        public void MediaServerBrowsesListsMatchesAndSearches()
        {
            var session = Session();
            // Browsing the root container "0" lists five category containers.
            Assert.Equal(new[] { "Albums", "Artists", "Genres", "Composers", "Tracks" }, Titles(Request(session, done => session.Browse(new MediaDatum("0"), done)), 0, 10));
            var albums = Request(session, done => session.List(iTags.Audio.Album, done));
            Assert.Equal(7u, albums.Total);
            // Titles at indexes 2 and 3 of the seven albums.
            Assert.Equal(new[] { "Open Fields", "Paper Kites" }, Titles(albums, 2, 2));
            var artists = Request(session, done => session.List(iTags.Audio.Artist, done));
            Assert.Equal(new[] { "Aster Quartet", "June Calder", "Mira Holt", "The Longhand" }, Titles(artists, 0, 10));
            // The fourth artist, The Longhand, whose browse lists its two albums.
            var artist = Call<IWatchableFragment<IMediaDatum>>(done => artists.Read(3, 1, done)).Data.Single();
            Assert.Equal(new[] { "Copper Roads", "Paper Kites" }, Titles(Request(session, done => session.Browse(artist, done)), 0, 10));
            Assert.Equal(new[] { "Pavel Orlov" }, Titles(Request(session, done => session.Match(iTags.Audio.Composer, "orl*", done)), 0, 10));
            var found = Request(session, done => session.Search("harbour", done));
            Assert.Equal(2u, found.Total);
            // The search found two, so reading five from index 1 returns only the last one.
            Assert.Equal(new[] { "Glass Harbour" }, Read(found, 1, 5, d => d, iTags.Audio.Title));
        }

        [Fact]
        public void RadioPresetPlays()
        {
            var room = Room("Study");
            var radio = On(() => new StandardRoomWatcherRadio(room, null));
            var controller = On(() => room.CreateController());
            // The first radio preset. Its state must report Playing after Play, with the room's
            // source being Radio.
            var preset = Call<IWatchableFragment<IMediaPreset>>(done => radio.Snapshot.Value.Read(0, 1, done)).Data.Single();
            var state = On(() => preset.CreateState());
            On(() => preset.Play());
            WaitFor(() => state.Playing.Value && room.Source.Value.Type == "Radio" && controller.TransportState.Value == "Playing");
        }

        [Fact]
        public async Task CredentialsSignInAndGiveATokenOnLogin()
        {
            var music = On(() => new StandardRoomWatcherMusic(Room("Kitchen"), null));
            // Creates a credentials subscription for the named service on the watchable thread.
            var subscription = Call<ICredentialsSubscription>(done => music.Create("qobuz.com", done));
            On(() => subscription.Set("someone", ""));
            // An empty password must give a status containing 401.
            WaitFor(() => subscription.Credentials.Value.Status.Contains("401"));
            On(() => subscription.Set("someone", "secret"));
            // With a password set, data is present and the status is empty.
            WaitFor(() => subscription.Credentials.Value.Data.Length > 0 && subscription.Credentials.Value.Status == "");
            // Login's task comes back through On and is awaited off the thread, and the token must
            // start with token-.
            Assert.StartsWith("token-", await On(() => subscription.Login()));
        }
    }
}

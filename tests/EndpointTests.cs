/*
 * Runs the playlists media endpoint over local storage in a fresh temporary folder. Changes go in
 * as commands on the provider's command queue, and results are read back both through an endpoint
 * session and by loading a new storage over the same folder. Send waits for the command tasks and
 * then for the thread, so the test can read state straight after it. Dispose stops the thread and
 * removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using telreRen;
using Xunit;

namespace Tests
{
    public class PlaylistTests : IDisposable
    {
        private readonly string iFolder = Path.Combine(Path.GetTempPath(), "playlists-" + Guid.NewGuid());
        private readonly WatchableThread iThread = new WatchableThread(e => { });
        private readonly TagManager iTags = new TagManager();
        private readonly ohLog.ILog iLog = new ohLog.Log(new ohLog.LogConsoleAppender());

        private OrderedFileStorageProvider<IPlaylist> CreateStorage()
        {
            // Each call makes a separate storage over the same folder and the .dpl2 extension,
            // which is how the test reads back what the provider wrote.
            return new OrderedFileStorageProvider<IPlaylist>(iFolder, iLog, null, new JsonSerializer<IPlaylist, Playlist>(iTags), ".dpl2", p => new Playlist(p));
        }

        private void Send(IPlaylistsStorageProvider aProvider, ICommand aCommand)
        {
            // Send hands back one task per command; waiting for them and then running an empty
            // action on the thread lets work queued there finish too.
            Task.WaitAll(aProvider.CommandQueue.Send(new[] { aCommand }).ToArray());
            iThread.Execute(() => { });
        }

        private static string Title(IMediaMetadata aMetadata, ITag aTag)
        {
            return aMetadata[aTag].Value;
        }

        [Fact]
        public void PlaylistIsCreatedRenamedReorderedAndDeletedOnDisk()
        {
            var provider = new LocalPlaylistsStorageProvider(iThread, CreateStorage());
            var endpoint = new PlaylistsMediaEndpoint(iThread, iTags, provider);
            // The provider enables itself asynchronously; the test waits up to 5 seconds for it
            // before sending commands.
            Assert.True(SpinWait.SpinUntil(() => provider.Enabled.Value, 5000));
            // Deferred Select: the metadata objects are built when CreatePlaylist enumerates the
            // tracks.
            var tracks = new[] { "One", "Two", "Three" }.Select(t =>
            {
                var metadata = new MediaMetadata();
                metadata.Add(iTags.Audio.Title, t);
                metadata.Add(iTags.Audio.Uri, "http://127.0.0.1/" + t);
                return (IMediaMetadata)metadata;
            });

            Send(provider, new CommandCreate<IPlaylist>(endpoint.CreatePlaylist(tracks, "Mix", 0)));

            // The session lists it as the app sees it; its datum finds the stored playlist again.
            IMediaDatum datum = null;
            var listed = new ManualResetEventSlim();
            iThread.Execute(() => endpoint.CreateSession("test", session => session.List(iTags.Playlist.Playlist, () =>
                session.Snapshot.Read(0, session.Snapshot.Total, CancellationToken.None, f => { datum = f.Data.Single(); listed.Set(); }))));
            Assert.True(listed.Wait(5000));
            Assert.Equal("Mix", Title(datum, iTags.Playlist.Title));
            var playlist = endpoint.GetPlaylist(datum);

            // Copies the datum with its id and types, then adds the new title, which the loaded
            // file must show.
            var renamed = new MediaDatum(datum, datum.Id, datum.Type.ToArray());
            renamed.Add(iTags.Playlist.Title, new MediaValue("Renamed"));
            Send(provider, new CommandUpdate<IPlaylist>(new Playlist(playlist) { MediaDatum = renamed }));
            var three = endpoint.GetPlaylist(datum).Tracks.Single(t => Title(t.MediaDatum, iTags.Audio.Title) == "Three");
            // Tracks were One, Two, Three at positions 0, 1, 2; moving Three to 0 gives Three,
            // One, Two, with One at position 1.
            Send(provider, new CommandMove<ITrack>(three, 0));

            // A fresh store reads the files back.
            var loaded = CreateStorage().Load(CancellationToken.None).Single();
            Assert.Equal("Renamed", Title(loaded.MediaDatum, iTags.Playlist.Title));
            Assert.Equal(new[] { "Three", "One", "Two" }, loaded.Tracks.OrderBy(t => t.Position).Select(t => Title(t.MediaDatum, iTags.Audio.Title)));
            Assert.Equal("http://127.0.0.1/One", Title(loaded.Tracks.Single(t => t.Position == 1).MediaDatum, iTags.Audio.Uri));
            // Loaded tracks point back to the loaded playlist object itself.
            Assert.Same(loaded, loaded.Tracks.First().Playlist);

            Send(provider, new CommandDelete<IPlaylist>(endpoint.GetPlaylist(datum)));
            // Deleting removes the playlist's file, so the folder is empty and a fresh load finds
            // nothing.
            Assert.Empty(Directory.GetFiles(iFolder));
            Assert.Empty(CreateStorage().Load(CancellationToken.None));

            endpoint.Dispose();
            provider.Dispose();
        }

        public void Dispose()
        {
            iThread.Dispose();
            Directory.Delete(iFolder, true);
        }
    }
}

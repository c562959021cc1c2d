/*
 * Presents the stored playlists as a media endpoint that can be listed and browsed. One datum
 * factory and one cancellation token source are created here and shared by every session that
 * CreateSession builds over the same storage provider. GetPlaylist and GetTrack read a datum's key
 * id through the factory's tree support and look it up among the stored playlists or a playlist's
 * tracks. Dispose cancels the shared token for all sessions at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace telreRen
{
    /// <summary>
    /// The saved playlists as a media endpoint: they can be listed and browsed, not searched.
    /// </summary>
    public class PlaylistsMediaEndpoint : IProxyMediaEndpoint, IDisposable
    {
        /// <summary>
        /// Used both as the endpoint Id and as the root of the browse tree support built in the
        /// constructor.
        /// </summary>
        public const string kPlaylistsEndpointRoot = "playlists";

        private readonly IWatchableThread iWatchableThread;
        private readonly ITagManager iTagManager;
        private readonly IPlaylistsStorageProvider iStorageProvider;
        /// <summary>
        /// Its Support is what reads key ids from data in GetPlaylist and GetTrack.
        /// </summary>
        private readonly PlaylistsMediaDatumFactory iFactory;
        /// <summary>
        /// Every session gets this one token; after Dispose, sessions created later get an already
        /// cancelled token.
        /// </summary>
        private readonly CancellationTokenSource iCancellationTokenSource;

        public PlaylistsMediaEndpoint(IWatchableThread aWatchableThread, ITagManager aTagManager, IPlaylistsStorageProvider aStorageProvider)
        {
            iWatchableThread = aWatchableThread;
            iTagManager = aTagManager;
            iStorageProvider = aStorageProvider;
            iFactory = new PlaylistsMediaDatumFactory(aTagManager, new BrowseTreeSupport(kPlaylistsEndpointRoot, aTagManager));
            iCancellationTokenSource = new CancellationTokenSource();
        }

        public string Id
        {
            get { return kPlaylistsEndpointRoot; }
        }

        public string Name
        {
            get { return "Playlists"; }
        }

        public string ManufacturerName
        {
            get { return string.Empty; }
        }

        public IDevice Device
        {
            // Always null: this endpoint is not tied to any device.
            get { return null; }
        }

        public bool SupportsList()
        {
            return true;
        }

        public bool SupportsSearch()
        {
            return false;
        }

        /// <summary>
        /// The session is handed over on the watchable thread.
        /// </summary>
        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback)
        {
            // The session is built right away on the calling thread; only the callback waits for
            // the watchable thread.
            var session = new PlaylistsMediaEndpointSession(iWatchableThread, iTagManager, iStorageProvider, iFactory, iCancellationTokenSource.Token);
            iWatchableThread.Schedule(() => aCallback(session));
        }

        /// <summary>
        /// Null when no stored playlist has the datum's key.
        /// </summary>
        public IPlaylist GetPlaylist(IMediaDatum aMediaDatum)
        {
            var id = iFactory.Support.GetKeyId(aMediaDatum);
            // Reads the current value of the watchable playlist list and returns the first
            // playlist whose Id equals the key id.
            return iStorageProvider.WatchablePlaylists.Value.FirstOrDefault(p => p.Id == id);
        }

        public ITrack GetTrack(IMediaDatum aMediaDatum, IPlaylist aPlaylist)
        {
            var id = iFactory.Support.GetKeyId(aMediaDatum);
            // Searches only the tracks of the given playlist and gives null when none has the key
            // id.
            return aPlaylist.Tracks.FirstOrDefault(t => t.Id == id);
        }

        public IPlaylist CreatePlaylist(IEnumerable<IMediaMetadata> aTracks, string aTitle, uint aPosition)
        {
            // Tracks, title and position go to the factory unchanged.
            return iFactory.CreatePlaylist(aTracks, aTitle, aPosition);
        }

        public void Dispose()
        {
            // Cancels the token shared by all sessions made by this endpoint.
            iCancellationTokenSource.Cancel();
        }
    }
}

/*
 * Owns the locally stored playlists and the media endpoint that presents them, and hands out track
 * collectors that add browsed tracks to playlists. Construction places an ordered JSON file store
 * in the Playlists folder under the data root, beneath a playlists storage provider. That provider
 * backs the playlists endpoint, which is registered with the favourites manager. Only one track
 * collector may exist at a time, and InsertAvailable is false while it does. Dispose, which must
 * run only once, unregisters and tears these down in reverse order.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Peldevio.KazooLib.Views;

using telreRen;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;


using CyreTro.Runner.Framework;

namespace Peldevio.KazooLib.Lib
{
    class PlaylistsController : IPlaylistsController
    {
        /// <summary>
        /// Playlist files are read and written with this extension inside the Playlists folder
        /// under the data root.
        /// </summary>
        private static string kPlaylistsFileExtension = ".dpl2";
        private static string kPlaylistsFolder = "Playlists";

        private readonly IWatchableThread iWatchableThread;
        private readonly IOrderedStorageProvider<IPlaylist> iOrderedStorageProvider;
        private readonly IPlaylistsStorageProvider iPlaylistsStorageProvider;
        private readonly Watchable<bool> iInsertAvailable;
        private readonly PlaylistsMediaEndpoint iMediaEndpoint;
        private readonly IMediaEndpointFavouritesManager iFavouritesManager;
        private readonly ITagManager iTagManager;
        private readonly ohLog.ILog iLog;
        private readonly IBrowseTreeSupport iBrowseTreeSupport;
        private bool iDisposed;
        private PlaylistTrackCollector iCurrentTrackCollector;
        private Dictionary<object, string> iTempLoggedWatchers;

        public PlaylistsController(IWatchableThread aWatchableThread, ohLog.ILog aLog, IFolderWatcherManager aFolderWatcherManager, string aDataRoot, ITagManager aTagManager, IMediaEndpointFavouritesManager aFavouritesManager)
        {
            iWatchableThread = aWatchableThread;
            iLog = aLog;
            iTagManager = aTagManager;
            iFavouritesManager = aFavouritesManager;
            iBrowseTreeSupport = new BrowseTreeSupport(PlaylistsMediaEndpoint.kPlaylistsEndpointRoot, iTagManager);
            
            // Files are serialized as IPlaylist through the concrete Playlist type, and the final
            // delegate wraps an IPlaylist in a new Playlist.
            iOrderedStorageProvider = new OrderedFileStorageProvider<IPlaylist>(Path.Combine(aDataRoot, kPlaylistsFolder), aLog, aFolderWatcherManager,
                new JsonSerializer<IPlaylist, Playlist>(aTagManager),
                kPlaylistsFileExtension,
                p => new Playlist(p));

            iPlaylistsStorageProvider = new LocalPlaylistsStorageProvider(aWatchableThread, iOrderedStorageProvider);

            iMediaEndpoint = new PlaylistsMediaEndpoint(aWatchableThread, aTagManager, iPlaylistsStorageProvider);
            iInsertAvailable = new Watchable<bool>(aWatchableThread, "PlaylistsController.InsertAvailable", true);

            // Registered here so that favourite queries on playlist items reach this endpoint;
            // Dispose unregisters it before the endpoint is disposed.
            iFavouritesManager.Register(iMediaEndpoint);

            iTempLoggedWatchers = new Dictionary<object, string>();
        }

        public IWatchable<bool> InsertAvailable
        {
            get { return iInsertAvailable; }
        }

        public IPlaylistTrackCollector CreateTrackCollector(IProxyMediaEndpoint aMediaEndpoint, IEnumerable<IMediaDatum> aMediaDatums, Action<uint> aActionComplete, Action aActionError)
        {
            // Only one collector may be active; it is cleared when it completes, when it fails, or
            // when the controller is disposed.
            Do.Assert(iCurrentTrackCollector == null);
            // Observers see insertion disabled until DisposeCurrentTrackCollector sets it back to
            // true.
            iInsertAvailable.Update(false);
            iCurrentTrackCollector = new PlaylistTrackCollector(iWatchableThread, iTagManager, iLog, this, iBrowseTreeSupport,
                                                                aMediaEndpoint,
                                                                aMediaDatums,
                                                                count =>
                                                                    {
                                                                        // The collector is disposed and cleared before the
                                                                        // caller's callback runs, so the callback may start
                                                                        // a new collector straight away without tripping the
                                                                        // assert above.
                                                                        DisposeCurrentTrackCollector();
                                                                        aActionComplete(count);
                                                                    },
                                                                () =>
                                                                    {
                                                                        DisposeCurrentTrackCollector();
                                                                        aActionError();
                                                                    });
            return iCurrentTrackCollector;
        }

        /// <summary>
        /// Also works when there is no current collector, and still restores InsertAvailable to
        /// true; the controller's Dispose relies on this.
        /// </summary>
        private void DisposeCurrentTrackCollector()
        {
            if(iCurrentTrackCollector != null)
            {
                iCurrentTrackCollector.Dispose();
                iCurrentTrackCollector = null;
            }
            iInsertAvailable.Update(true);
        }

        public EditablePlaylistView CurrentEditingView
        {
            get;
            set;
        }

        public IPlaylist GetPlaylist(IMediaDatum aMediaDatum)
        {
            iWatchableThread.Assert();
            return iMediaEndpoint.GetPlaylist(aMediaDatum);
        }

        public ITrack GetTrack(IMediaDatum aMediaDatum, IPlaylist aPlaylist)
        {
            iWatchableThread.Assert();
            return iMediaEndpoint.GetTrack(aMediaDatum, aPlaylist);
        }

        public IPlaylist CreatePlaylist(IEnumerable<IMediaMetadata> aTracks, string aTitle, uint aPosition)
        {
            return iMediaEndpoint.CreatePlaylist(aTracks, aTitle, aPosition);
        }

        public IProxyMediaEndpoint Endpoint
        {
            get { return iMediaEndpoint; }
        }

        public IWatchable<IEnumerable<IPlaylist>> WatchablePlaylists
        {
            get { return iPlaylistsStorageProvider.WatchablePlaylists; }
        }

        public ICommandQueue CommandQueue
        {
            get { return iPlaylistsStorageProvider.CommandQueue; }
        }

        public IWatchable<bool> Enabled
        {
            get { return iPlaylistsStorageProvider.Enabled; }
        }

        /// <summary>
        /// Records a key and label for each watcher of InsertAvailable; each key may be added only
        /// once and must be removed before Dispose, which writes one user-log line for every key
        /// still present.
        /// </summary>
        public void TempLogging_InsertAvailableWatcherAdded(object aKey, string aId)
        {
            Do.Assert(!iTempLoggedWatchers.ContainsKey(aKey));
            iTempLoggedWatchers[aKey] = aId;
        }

        public void TempLogging_InsertAvailableWatcherRemoved(object aKey)
        {
            Do.Assert(iTempLoggedWatchers.ContainsKey(aKey));
            iTempLoggedWatchers.Remove(aKey);
        }

        public void Dispose()
        {
            Do.Assert(!iDisposed);
            // Set before teardown, so a second Dispose trips the assert.
            iDisposed = true;

            // Unregistering before the endpoint is disposed detaches the manager's event handler
            // while the endpoint is still live.
            iFavouritesManager.UnRegister(iMediaEndpoint);
            
            iMediaEndpoint.Dispose();
            iPlaylistsStorageProvider.Dispose();
            iOrderedStorageProvider.Dispose();

            // Any collector still running is cancelled here, and InsertAvailable is set to true
            // before it is disposed below.
            DisposeCurrentTrackCollector();

            foreach (var key in iTempLoggedWatchers.Keys)
            {
                UserLog.Instance.Write("pivotal bug 94669554: " + iTempLoggedWatchers[key]);
            }

            iInsertAvailable.Dispose();
        }
    }
}

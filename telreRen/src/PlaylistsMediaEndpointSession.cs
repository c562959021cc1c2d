/*
 * Serves playlists and their tracks as media-endpoint snapshots. List and Browse each cancel the
 * previous request's token source, create a new one linked to the session token, and pass a
 * snapshot builder to CreateSnapshot. CreateSnapshot replaces any earlier watcher on
 * WatchablePlaylists with one that reruns DoCreateSnapshot on each notification. DoCreateSnapshot
 * runs the builder, wraps its result in a CachingWatchableSnapshot on the watchable thread, and
 * hands it to CreateSnapshotCallback, which stores it for the Snapshot property before calling the
 * caller's action. Failures reach the Error handler through OnError, and Dispose cancels and drops
 * the current request and watcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace telreRen
{

    class PlaylistsMediaEndpointSession : IMediaEndpointSession
    {

        /// <summary>
        /// Every collaborator is stored as given; the passed token is the parent of each
        /// per-request token source, so cancelling it cancels every request.
        /// </summary>
        public PlaylistsMediaEndpointSession
        (
            IWatchableThread aWatchableThread,
            ITagManager aTagManager,
            IPlaylistsStorageProvider aPlaylistsStorageProvider,
            PlaylistsMediaDatumFactory aMediaDatumFactory,
            CancellationToken aCancellationToken
        )
        {
            iWatchableThread = aWatchableThread;
            iTagManager = aTagManager;
            iPlaylistsStorageProvider = aPlaylistsStorageProvider;
            iMediaDatumFactory = aMediaDatumFactory;
            iCancellationToken = aCancellationToken;
            iDisposeHandler = new DisposeHandler();
        }

        // IMediaEndpointSession

        public void Browse(IMediaDatum aDatum, Action aCallback)
        {
            iWatchableThread.Assert();

            // Cancelling the old source stops an earlier request that is still running from
            // delivering its snapshot, because DoCreateSnapshot checks the token before each
            // delivery.
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }

            // The source is linked, so either session-level cancellation or the next List or
            // Browse call cancels this request.
            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationToken);
            CancellationToken token = iCancellationTokenSource.Token;

            // The datum is mapped to a key id and compared with each playlist Id; when nothing
            // matches, only an error is reported and aCallback is never called.
            var itemId = iMediaDatumFactory.Support.GetKeyId(aDatum);
            var playlist = iPlaylistsStorageProvider.WatchablePlaylists.Value.FirstOrDefault(p => p.Id == itemId);
            
            if (playlist == null)
            {
                OnError(new MediaDatumNotFoundException(aDatum));
                return;
            }

            // The builder below runs again on each playlists notification, so it looks the
            // playlist up afresh instead of reusing the one found above.
            CreateSnapshot(
                () =>
                {
                    // Playlist might have been updated since last CreateSnapshot
                    playlist = iPlaylistsStorageProvider.WatchablePlaylists.Value.FirstOrDefault(p => p.Id == itemId);
                    var sorted = new List<IMediaDatum>();
                    // A playlist removed after Browse started yields an empty list rather than an
                    // error.
                    if (playlist != null)
                    {
                        // Tracks are ordered by ascending Position, so positions 2, 0, 1 come out
                        // as 0, 1, 2.
                        var snapshot = from track in playlist.Tracks
                            orderby track.Position
                            select iMediaDatumFactory.Create(track);
                        foreach (var track in snapshot)
                        {
                            sorted.Add(track);
                        }
                    }

                    // The list is already built at this point and the task only wraps it; if the
                    // token is cancelled before the task starts, the task is cancelled and nothing
                    // is delivered.
                    return Task.Factory.StartNew(() => (ISnapshot<IMediaDatum>) new ListSnapshot<IMediaDatum>(sorted, String.Empty), token);
                },
                aDatum2 => aDatum2,
                token,
                CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Errors are dispatched later on the watchable thread and only while the session is not
        /// disposed; the handler receives a new MediaEndpointSessionError, and with no handler set
        /// nothing happens.
        /// </summary>
        void OnError(Exception aException)
        {
            iWatchableThread.Schedule(
                () =>
                {
                    iDisposeHandler.WhenNotDisposed(
                        () =>
                        {
                            if (iErrorAction != null)
                            {
                                iErrorAction(new MediaEndpointSessionError());
                            }
                        });
                });
        }

        /// <summary>
        /// The property is write-only, and the handler is read at the moment an error is
        /// dispatched, so replacing it affects errors still pending.
        /// </summary>
        public Action<MediaEndpointSessionError> Error
        {
            set { iErrorAction = value; }
        }

        /// <summary>
        /// Link, Match and Search are not supported by this session and always throw.
        /// </summary>
        public void Link(ITag aTag, String aValue, Action aCallback)
        {
            throw new NotSupportedException();
        }

        void CreateSortedSnapshot<T>(
            Func<Task<ISnapshot<T>>> aSnapshotFn,
            Func<T, IMediaDatum> aFactoryFn,
            IComparer<IMediaDatum> aComparer,
            CancellationToken aCancellationToken,
            Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            Action<IWatchableSnapshot<IMediaDatum>> snapshotCallback =
                (IWatchableSnapshot<IMediaDatum> aSnapshot) =>
                {
                    var sortSnapshotTask = aSnapshot.Sort(aComparer, aCancellationToken);
                    sortSnapshotTask.ContinueWith(
                        (task) => iWatchableThread.Schedule(
                            () =>
                            {
                                if (!aCancellationToken.IsCancellationRequested)
                                    aCallback(task.Result);
                            }),
                        aCancellationToken, 
                        TaskContinuationOptions.NotOnCanceled, 
                        TaskScheduler.Default);
                };

            CreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, snapshotCallback);
        }

        void CreateSnapshot<T>(
            Func<Task<ISnapshot<T>>> aSnapshotFn,
            Func<T, IMediaDatum> aFactoryFn,
            CancellationToken aCancellationToken,
            Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            // The watcher is replaced on the watchable thread and only while not disposed, so a
            // session that has already been disposed does not subscribe again.
            iWatchableThread.Schedule(
                () =>
                {
                    iDisposeHandler.WhenNotDisposed(
                        () =>
                        {
                            // Only one watcher is held at a time; disposing the previous one stops
                            // the earlier request's builder from rerunning on later changes.
                            if (iPlaylistsWatcher != null)
                            {
                                iPlaylistsWatcher.Dispose();
                                iPlaylistsWatcher = null;
                            }

                            // The playlists value passed to the watcher is ignored because the
                            // builder reads WatchablePlaylists.Value itself.
                            iPlaylistsWatcher = iPlaylistsStorageProvider.WatchablePlaylists.CreateWatcher((aPlaylists) => DoCreateSnapshot(
                                aSnapshotFn, aFactoryFn, aCancellationToken, aCallback));
                        });
                });
        }

        void DoCreateSnapshot<T>(
            Func<Task<ISnapshot<T>>> aSnapshotFn,
            Func<T, IMediaDatum> aFactoryFn,
            CancellationToken aCancellationToken,
            Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            // The builder runs synchronously in the caller, which is either the watcher
            // notification or a rebuild requested by a snapshot.
            var task = aSnapshotFn();

            // Continue on success
            task.ContinueWith(
                aTask =>
                {
                    iWatchableThread.Schedule(
                   () =>
                   {
                       if (aCancellationToken.IsCancellationRequested)
                           return;

                       // A null result is dropped. The last argument lets the snapshot ask for a
                       // rebuild, which reruns this method with the same builder and token unless
                       // the request has since been cancelled.
                       if (aTask.Result != null)
                           aCallback(new CachingWatchableSnapshot<T>(iWatchableThread, aTask.Result, aFactoryFn,
                                                                     OnError, 
                                                                     () => iWatchableThread.Schedule(
                                                                         () =>
                                                                         {
                                                                             if (!aCancellationToken.IsCancellationRequested)
                                                                                DoCreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback);
                                                                         })));
                   
                   });
                },
                aCancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

            // Continue on failure
            task.ContinueWith(t =>
                                  {
                                      if (t.IsFaulted)
                                      {
                                          // Only the first inner exception of the
                                          // AggregateException is passed on.
                                          var aggException = t.Exception;

                                          // Cancel requests from the current PlaylistsMediaEndpointSession
                                          // occur when repeatedly browsing containers e.g., clicking through an album
                                          // before all album cover art is rendered. Exceptions aren't really errors, but 
                                          // rather an artifact of invalidated cancellation tokens.
                                          if (!aCancellationToken.IsCancellationRequested)
                                              OnError(aggException.InnerException);
                                      }
                                  },
                              TaskContinuationOptions.NotOnRanToCompletion);
        }

        public void List(ITag aTag, Action aCallback)
        {
            iWatchableThread.Assert();

            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }

            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationToken);
            CancellationToken token = iCancellationTokenSource.Token;

            // Only the playlists tag can be listed, and because ITag is an interface, the
            // comparison is by reference.
            if (aTag == iTagManager.Playlist.Playlist)
            {
                CreateSnapshot(
                    () =>
                    {
                        // Playlists with no Version, or whose major version exceeds
                        // Playlist.kCurrentVersion's, are left out. If the current major were 2, a
                        // 3.0 playlist would be hidden while 1.5 and 2.9 are shown. The newest
                        // LastModified comes first.
                        var snapshot = from playlist in iPlaylistsStorageProvider.WatchablePlaylists.Value
                                       where playlist.Version != null && playlist.Version.Major <= Playlist.kCurrentVersion.Major
                                       orderby playlist.LastModified descending 
                                       select iMediaDatumFactory.Create(playlist);
                        var snapshotList = new List<IMediaDatum>();
                        foreach (var item in snapshot)
                        {
                            snapshotList.Add(item);
                        }

                        return Task.Factory.StartNew(() => (ISnapshot<IMediaDatum>) new ListSnapshot<IMediaDatum>(snapshotList, String.Empty), token);
                    },
                    aDatum => aDatum,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else
            {
                // The exception is thrown after the previous request was already cancelled, so an
                // invalid tag still ends the earlier listing.
                throw new ArgumentException(String.Format("Invalid List args: {0}", aTag.FullName));
            }
        }


        public void Match(ITag aTag, String aValue, Action aCallback)
        {
            throw new NotSupportedException();
        }

        public void Search(String aValue, Action aCallback)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the latest snapshot stored by CreateSnapshotCallback, or null before the first
        /// delivery.
        /// </summary>
        public IWatchableSnapshot<IMediaDatum> Snapshot
        {
            get
            {
                using (iDisposeHandler.Lock())
                    return iSnapshot;
            }
        }

        /// <summary>
        /// Each delivered snapshot, the first and every rebuilt one, replaces iSnapshot before the
        /// caller's action runs, so the action can read Snapshot.
        /// </summary>
        Action<IWatchableSnapshot<IMediaDatum>> CreateSnapshotCallback(Action aCallback)
        {
            return new Action<IWatchableSnapshot<IMediaDatum>>(
                (IWatchableSnapshot<IMediaDatum> aSnapshot) =>
                {
                    iWatchableThread.Assert();
                    iSnapshot = aSnapshot;
                    aCallback();
                });

        }


#region IDisposable Members

        public void Dispose()
        {
            iWatchableThread.Assert();

            // The dispose handler goes first, because the scheduled error and watcher work checks
            // it through WhenNotDisposed; cancelling then stops builds in flight, and disposing
            // the watcher stops rebuilds on change.
            iDisposeHandler.Dispose();
            
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource = null;
            }

            if (iPlaylistsWatcher != null)
            {
                iPlaylistsWatcher.Dispose();
                iPlaylistsWatcher = null;
            }
        }

#endregion

#region Members

        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly CancellationToken iCancellationToken;
        private readonly IPlaylistsStorageProvider iPlaylistsStorageProvider;
        private readonly PlaylistsMediaDatumFactory iMediaDatumFactory;
        private Action<MediaEndpointSessionError> iErrorAction;
        /// <summary>
        /// Belongs only to the current request; each List or Browse call replaces it, and Dispose
        /// sets it to null.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;
        private readonly DisposeHandler iDisposeHandler;
        /// <summary>
        /// The last delivered snapshot, written on the watchable thread by CreateSnapshotCallback.
        /// </summary>
        private IWatchableSnapshot<IMediaDatum> iSnapshot;
        /// <summary>
        /// The current request's subscription to WatchablePlaylists; at most one is held.
        /// </summary>
        private IDisposable iPlaylistsWatcher;

#endregion
    }

}

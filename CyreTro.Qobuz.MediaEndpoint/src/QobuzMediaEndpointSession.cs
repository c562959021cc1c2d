/*
 * Turns three kinds of requests into watchable snapshots of media datums backed by a Qobuz client:
 * Browse opens a datum, List opens one of three fixed roots, and Match runs a search. Each request
 * must come on the watchable thread. It cancels the previous request's token source, makes a fresh
 * token, and passes CreateSnapshot a function that starts the fetch task and a per-item factory
 * that turns each result into an IMediaDatum. CreateSnapshot replaces the favourites watcher with
 * an AggregateBinding whose callback runs DoCreateSnapshot. When the task completes, its result is
 * wrapped in a CachingWatchableSnapshot and stored in iSnapshot before the caller's callback runs.
 * Fetch faults are reported through the Error action. iSnapshot, iCancellationTokenSource and
 * iFavouritesWatcher are the per-request state that each new request replaces.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;
using System.Text.RegularExpressions;

namespace CyreTro.Qobuz.MediaEndpoint
{
    partial class QobuzMediaEndpointSession : IMediaEndpointSession
    {
        /// <summary>
        /// List passes these same keys to CreateContainer: kRoot for the root container and kLevel1
        /// for its children. Browse reads them back with Support.Search, so the two places must use
        /// matching strings.
        /// </summary>
        readonly string kRoot = "root";
        readonly string kLevel1 = "level1";

        /// <summary>
        /// iCancellationToken is the session-wide token; Browse and List link each request's token
        /// source to it, so cancelling it also cancels those requests.
        /// </summary>
        readonly ITagManager iTagManager;
        readonly IWatchableThread iWatchableThread;
        readonly QobuzClient iClient;
        readonly QobuzMediaDatumFactory iFactory;
        readonly DisposeHandler iDisposeHandler;
        readonly ILocalisation iLocalisation;
        readonly CancellationToken iCancellationToken;
        readonly IFavouritesManager iFavouritesManager;

        /// <summary>
        /// Set through Error and read only in OnError on the watchable thread. It may stay null,
        /// and then errors are dropped.
        /// </summary>
        Action<MediaEndpointSessionError> iErrorAction;
        /// <summary>
        /// Null until the first request completes. It is written on the watchable thread by the
        /// callback from CreateSnapshotCallback.
        /// </summary>
        IWatchableSnapshot<IMediaDatum> iSnapshot;
        /// <summary>
        /// The token source of the latest request. Cancelling it makes any pending continuation of
        /// that request drop its result instead of replacing a newer snapshot.
        /// </summary>
        CancellationTokenSource iCancellationTokenSource;
        /// <summary>
        /// The favourites binding of the latest request. Only one is alive at a time:
        /// CreateSnapshot disposes the old one before creating the next, and Dispose releases the
        /// last.
        /// </summary>
        IDisposable iFavouritesWatcher;

        public QobuzMediaEndpointSession(
            ITagManager aTagManager,
            IWatchableThread aWatchableThread,
            QobuzClient aClient,
            ILocalisation aLocalisation,
            CancellationToken aCancellationToken,
            IFavouritesManager aFavouritesManager,
            QobuzMediaDatumFactory aFactory
        )
        {
            // The constructor only stores its dependencies and starts no fetch, so Snapshot stays
            // null until Browse, List or Match has completed once.
            iTagManager = aTagManager;
            iFavouritesManager = aFavouritesManager;

            iWatchableThread = aWatchableThread;
            iClient = aClient;
            iDisposeHandler = new DisposeHandler();
            iLocalisation = aLocalisation;
            iCancellationToken = aCancellationToken;
            iFactory = aFactory;
        }

        #region IMediaEndpointSession

        public IWatchableSnapshot<IMediaDatum> Snapshot
        {
            get
            {
                // Reading under the dispose handler's lock keeps the read in order with Dispose.
                using(iDisposeHandler.Lock())
                {
                    return iSnapshot;
                }
            }
        }

        public void Browse(IMediaDatum aDatum, Action aCallback)
        {
            // All request methods check that they run on the watchable thread, because the
            // per-request fields are not otherwise locked.
            iWatchableThread.Assert();

            if(iCancellationTokenSource != null)
            {
                // Cancelling first means a slower earlier request cannot overwrite the snapshot of
                // this one when it finishes.
                iCancellationTokenSource.Cancel();
            }
            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationToken);
            CancellationToken lToken = iCancellationTokenSource.Token;

            // An eRoot datum is one of the level-one containers built by List, so its root and
            // level-one values can be found under kRoot and kLevel1.
            EDatumType type = iFactory.Support.GetDatumType(aDatum);
            if (type == EDatumType.eRoot)
            {
                String lFavourite = iFactory.Support.Search(aDatum, kRoot);
                Do.Assert(lFavourite != null);
                // List stored root.ToString(), so for example "favourites" parses back to
                // EQobuzBrowseRoot.favourites.
                var root = (EQobuzBrowseRoot)Enum.Parse(typeof(EQobuzBrowseRoot), lFavourite);

                String lLevel1 = iFactory.Support.Search(aDatum, kLevel1);
                Do.Assert(lLevel1 != null);

                // Under featured, lLevel1 is a slug such as "new-releases" that goes straight to
                // the featured call. "editor-picks" is used by two containers. The one tagged with
                // Album ("Qobuz Picks") lists albums, and the one tagged with Playlist ("Qobuz
                // Playlists") lists playlists.
                if (root == EQobuzBrowseRoot.featured)
                {
                    if(aDatum.Type.Contains(iTagManager.Audio.Album))
                    {
                        iFavouritesManager.RefreshAlbums(false);
                        // The favourites watchables passed here become the sources of the
                        // AggregateBinding in CreateSnapshot. That binding's callback is what
                        // actually starts the fetch.
                        CreateSnapshot(
                        () => { return iClient.GetFeaturedAlbums(lLevel1, lToken);},
                        (IAlbum aItem) => { return iFactory.CreateAlbum(aDatum, aItem); },
                        lToken,
                        new[] { iFavouritesManager.Albums },
                        CreateSnapshotCallback(aCallback));
                    }
                    else
                    {
                        Do.Assert(aDatum.Type.Contains(iTagManager.Playlist.Playlist));
                        CreateSnapshot(
                        () => {return iClient.GetFeaturedPlaylists(lLevel1, lToken);},
                        (IPlaylist aItem) => {return iFactory.CreatePlaylist(aDatum, aItem);},
                        lToken,
                        null,
                        CreateSnapshotCallback(aCallback));
                    }
                }
                else if (root == EQobuzBrowseRoot.favourites)
                {
                    // Under favourites and purchased, lLevel1 is an EDatumType name such as
                    // "eArtist", written by List, which parses back to select the matching user
                    // list.
                    switch((EDatumType)Enum.Parse(typeof(EDatumType), lLevel1))
                    {
                        case EDatumType.eAlbum:
                            iFavouritesManager.RefreshAlbums(true);
                            CreateSnapshot(
                            () => {return iClient.GetUserFavouriteAlbums(null, lToken);},
                            (IAlbum aItem) => {return iFactory.CreateAlbum(aDatum, aItem);},
                            lToken,
                            new[] { iFavouritesManager.Albums },
                            CreateSnapshotCallback(aCallback));
                            break;
                        case EDatumType.eArtist:
                            iFavouritesManager.RefreshArtists(true);
                            CreateSnapshot(
                            () => {return iClient.GetUserFavouriteArtists(null, lToken);},
                            (IArtist aItem) => { return iFactory.CreateArtist(aDatum, aItem); },
                            lToken,
                            new[] { iFavouritesManager.Artists },
                            CreateSnapshotCallback(aCallback));
                            break;
                        case EDatumType.ePlaylist:
                            // User playlists are given no favourites watchables, unlike the other
                            // three favourites lists.
                            CreateSnapshot(
                            () => {return iClient.GetUserPlaylists(null, lToken);},
                            (IPlaylist aItem) => {return iFactory.CreatePlaylist(aDatum, aItem);},
                            lToken,
                            null,
                            CreateSnapshotCallback(aCallback));
                            break;
                        case EDatumType.eTrack:
                            iFavouritesManager.RefreshTracks(true);
                            CreateSnapshot(
                            () => { return iClient.GetUserFavouriteTracks(null, lToken);},
                            (ITrack aItem) => {return iFactory.CreateTrack(aDatum, aItem);},
                            lToken,
                            new[] { iFavouritesManager.Tracks },
                            CreateSnapshotCallback(aCallback));
                            break;
                        default:
                            Do.Assert(false);
                            break;
                    }
                }
                else if (root == EQobuzBrowseRoot.purchased)
                {
                    switch((EDatumType)Enum.Parse(typeof(EDatumType), lLevel1))
                    {
                        case EDatumType.eAlbum:
                            iFavouritesManager.RefreshAlbums(true);
                            CreateSnapshot(
                            () => {return iClient.GetPurchasedAlbums(null, lToken);},
                            (IAlbum aItem) => {return iFactory.CreateAlbum(aDatum, aItem);},
                            lToken,
                            new[] { iFavouritesManager.Albums },
                            CreateSnapshotCallback(aCallback));
                            break;
                        case EDatumType.eTrack:
                            iFavouritesManager.RefreshTracks(true);
                            CreateSnapshot(
                            () => {return iClient.GetPurchasedTracks(null, lToken);},
                            (ITrack aItem) => {return iFactory.CreateTrack(aDatum, aItem);},
                            lToken,
                            new[] { iFavouritesManager.Tracks },
                            CreateSnapshotCallback(aCallback));
                            break;
                        default:
                            Do.Assert(false);
                            break;
                    }
                }
                else
                {
                    Do.Assert(false);
                }
            }
            else
            {
                // A non-root datum is opened by its own type tag: an album lists its tracks, an
                // artist lists its albums, and a playlist lists its tracks. For any other type no
                // snapshot is created and aCallback is not called, although the previous request
                // has already been cancelled.
                if(aDatum.Type.Contains(iTagManager.Audio.Album))
                {
                    iFavouritesManager.RefreshAlbums(false);
                    iFavouritesManager.RefreshTracks(false);
                    // Album tracks depend on both album and track favourites, so both watchables
                    // are bound.
                    CreateSnapshot(() => { return iClient.GetAlbumTracks(iFactory.Support.GetKeyId(aDatum), lToken); },
                        (ITrack t) => { return iFactory.CreateTrack(aDatum, t);},
                        lToken,
                        new[] { iFavouritesManager.Albums, iFavouritesManager.Tracks },
                        CreateSnapshotCallback(aCallback));
                }
                else if(aDatum.Type.Contains(iTagManager.Audio.Artist))
                {
                    iFavouritesManager.RefreshArtists(false);
                    // The artist key must parse as an unsigned 32-bit integer, while album and
                    // playlist keys are passed as strings. The parse runs when the fetch function
                    // is invoked, not when this line runs.
                    CreateSnapshot(() => { return iClient.GetArtistAlbums(UInt32.Parse(iFactory.Support.GetKeyId(aDatum)), lToken); },
                        (IAlbum a) => { return iFactory.CreateAlbum(aDatum, a); },
                        lToken,
                        new[] { iFavouritesManager.Artists },
                        CreateSnapshotCallback(aCallback));
                }
                else if (aDatum.Type.Contains(iTagManager.Playlist.Playlist))
                {
                    iFavouritesManager.RefreshTracks(false);
                    CreateSnapshot(() => { return iClient.GetPlaylistTracks(iFactory.Support.GetKeyId(aDatum), lToken); },
                        (ITrack aTrack) => { return iFactory.CreateTrack(aDatum, aTrack, false);},
                        lToken,
                        new[] { iFavouritesManager.Tracks },
                        CreateSnapshotCallback(aCallback));
                }

            }
        }

        public Action<MediaEndpointSessionError> Error
        {
            set
            {
                iErrorAction = value;
            }
        }

        /// <summary>
        /// Maps the three system tags List accepts onto browse roots: Realm gives featured, Root
        /// gives purchased, and Path gives favourites.
        /// </summary>
        private EQobuzBrowseRoot GetListRoot(ITag aTag)
        {
            if(aTag == iTagManager.System.Realm)
            {
                return EQobuzBrowseRoot.featured;
            }
            else if(aTag == iTagManager.System.Root)
            {
                return EQobuzBrowseRoot.purchased;
            }
            else if(aTag == iTagManager.System.Path)
            {
                return EQobuzBrowseRoot.favourites;
            }
            else
            {
                Do.Assert(false);
                // After the assertion, an unknown tag yields -1, which matches no root, so List
                // falls into its final branch.
                return (EQobuzBrowseRoot)(-1);
            }
        }

        public void List(ITag aTag, Action aCallback)
        {
            iWatchableThread.Assert();

            if(iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }
            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationToken);
            CancellationToken lToken = iCancellationTokenSource.Token;

            EQobuzBrowseRoot root = GetListRoot(aTag);
            // This parentless container carries the root name under kRoot. Each level-one
            // container below uses it as its parent, which is how Browse later finds the root.
            IMediaDatum fakeRootDatum = iFactory.CreateContainer(null, kRoot, root.ToString(), root.ToString());

            if (root == EQobuzBrowseRoot.featured)
            {
                // The root lists are fixed, but they are built inside a task so they fit
                // CreateSnapshot's task-returning signature. The item factory is the identity
                // because the entries are already IMediaDatum values.
                CreateSnapshot(() =>
                {
                    return Task.Factory.StartNew<ISnapshot<IMediaDatum>>(() =>
                    {
                        // The value under kLevel1 is the featured slug that Browse passes on. The
                        // type tags decide whether Browse lists albums or playlists for it.
                        List<IMediaDatum> lData = new List<IMediaDatum>()
                        {
                            iFactory.CreateContainer(fakeRootDatum, kLevel1, "new-releases", "New Releases", string.Empty, new[] { iTagManager.Container.Title, iTagManager.Audio.Album }),
                            iFactory.CreateContainer(fakeRootDatum, kLevel1, "editor-picks", "Qobuz Playlists", string.Empty, new[] { iTagManager.Container.Title, iTagManager.Playlist.Playlist }),
                            iFactory.CreateContainer(fakeRootDatum, kLevel1, "most-streamed", "Most Streamed", string.Empty, new[] { iTagManager.Container.Title, iTagManager.Audio.Album }),
                            iFactory.CreateContainer(fakeRootDatum, kLevel1, "best-sellers", "Best Sellers", string.Empty, new[] { iTagManager.Container.Title, iTagManager.Audio.Album }),
                            iFactory.CreateContainer(fakeRootDatum, kLevel1, "editor-picks", "Qobuz Picks", string.Empty, new[] { iTagManager.Container.Title, iTagManager.Audio.Album }),
                            iFactory.CreateContainer(fakeRootDatum, kLevel1, "press-awards", "Press Awards", string.Empty, new[] { iTagManager.Container.Title, iTagManager.Audio.Album })
                        };
                        return new ListSnapshot<IMediaDatum>(lData);
                    });
                },
                (IMediaDatum aDatum2) => { return aDatum2; },
                lToken,
                null,
                CreateSnapshotCallback(aCallback));
            }
            else if(root == EQobuzBrowseRoot.favourites)
            {
                CreateSnapshot(() =>
                {
                    return Task.Factory.StartNew<ISnapshot<IMediaDatum>>(() =>
                    {
                        // The value under kLevel1 is the EDatumType name, for example "eAlbum",
                        // which Browse parses to choose the favourites list.
                        List<IMediaDatum> lData = new List<IMediaDatum>
                        {
                            iFactory.CreateContainer(fakeRootDatum, kLevel1, EDatumType.eAlbum.ToString(), iLocalisation.FavouriteAlbums, string.Empty, new[] { iTagManager.Container.Title, iTagManager.Audio.Album }),
                            iFactory.CreateContainer(fakeRootDatum, kLevel1, EDatumType.eArtist.ToString(), iLocalisation.FavouriteArtists, string.Empty, new[] { iTagManager.Container.Title, iTagManager.Audio.Artist, iTagManager.Audio.Album }),
                            iFactory.CreateContainer(fakeRootDatum, kLevel1, EDatumType.eTrack.ToString(), iLocalisation.FavouriteTracks, string.Empty, new[] { iTagManager.Container.Title }),
                            iFactory.CreateContainer(fakeRootDatum, kLevel1, EDatumType.ePlaylist.ToString(), iLocalisation.UserPlaylists, string.Empty, new[] { iTagManager.Container.Title, iTagManager.Playlist.Playlist })
                        };
                        return new ListSnapshot<IMediaDatum>(lData);
                    });
                },
                (IMediaDatum aDatum2) => { return aDatum2; },
                lToken,
                null,
                CreateSnapshotCallback(aCallback));
            }
            else if(root == EQobuzBrowseRoot.purchased)
            {
                CreateSnapshot(() =>
                {
                    return Task.Factory.StartNew<ISnapshot<IMediaDatum>>(() =>
                    {
                        // Purchased offers only albums and tracks, matching the two cases Browse
                        // handles under purchased.
                        List<IMediaDatum> lData = new List<IMediaDatum>
                        {
                            iFactory.CreateContainer(fakeRootDatum, kLevel1, EDatumType.eAlbum.ToString(), iLocalisation.PurchasedAlbums, string.Empty, new[] { iTagManager.Container.Title, iTagManager.Audio.Album }),
                            iFactory.CreateContainer(fakeRootDatum, kLevel1, EDatumType.eTrack.ToString(), iLocalisation.PurchasedTracks, string.Empty, new[] { iTagManager.Container.Title })
                        };
                        return new ListSnapshot<IMediaDatum>(lData);
                    });
                },
                (IMediaDatum aDatum2) => { return aDatum2; },
                lToken,
                null,
                CreateSnapshotCallback(aCallback));
            }
            else
            {
                Do.Assert(false);
            }
        }

        public void Match(ITag aTag, string aValue, Action aCallback)
        {
            iWatchableThread.Assert();

            if(iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }
            // As in Browse and List, the previous request is cancelled before this search starts.
            iCancellationTokenSource = new CancellationTokenSource();
            CancellationToken lToken = iCancellationTokenSource.Token;

            // The tag selects the search kind. Results get a null parent because they do not come
            // from any browsed datum. An unrecognised tag starts no search, and aCallback is never
            // called.
            if(aTag == iTagManager.Audio.Track)
            {
                iFavouritesManager.RefreshTracks(false);
                CreateSnapshot(() => { return iClient.SearchTracks(aValue, lToken); },
                    (ITrack t) => { return iFactory.CreateTrack(null, t); },
                    lToken,
                    new[] { iFavouritesManager.Tracks},
                    CreateSnapshotCallback(aCallback));
            }
            else if(aTag == iTagManager.Audio.Album)
            {
                iFavouritesManager.RefreshAlbums(false);
                CreateSnapshot(() => { return iClient.SearchAlbums(aValue, lToken); },
                    (IAlbum a) => { return iFactory.CreateAlbum(null, a); },
                    lToken,
                    new[] { iFavouritesManager.Albums },
                    CreateSnapshotCallback(aCallback));
            }
            else if (aTag == iTagManager.Audio.Artist)
            {
                iFavouritesManager.RefreshArtists(false);
                CreateSnapshot(() => { return iClient.SearchArtists(aValue, lToken); },
                    (IArtist a) => { return iFactory.CreateArtist(null, a); },
                    lToken,
                    new[] { iFavouritesManager.Artists },
                    CreateSnapshotCallback(aCallback));
            }
            else if (aTag == iTagManager.Playlist.Playlist)
            {
                // Playlist search binds an empty set of favourites, where Browse passes null for
                // playlist lists.
                CreateSnapshot(() => { return iClient.SearchPlaylists(aValue, lToken); },
                    (IPlaylist p) => { return iFactory.CreatePlaylist(null, p); },
                    lToken,
                    new IWatchable<IFavourites>[0],
                    CreateSnapshotCallback(aCallback));
            }

        }

        /// <summary>
        /// Wraps the caller's callback so the new snapshot is stored before the caller runs. Code
        /// inside aCallback therefore already sees it through Snapshot.
        /// </summary>
        private Action<IWatchableSnapshot<IMediaDatum>> CreateSnapshotCallback(Action aCallback)
        {
            return (IWatchableSnapshot<IMediaDatum> aSnapshot) =>
            {
                iWatchableThread.Assert();
                iSnapshot = aSnapshot;
                aCallback();
            };
        }

        /// <summary>
        /// The work is queued onto the watchable thread and skipped by WhenNotDisposed if the
        /// session was disposed in the meantime. The fetch is started only from the
        /// AggregateBinding callback, so it runs when the binding invokes that callback.
        /// </summary>
        private void CreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn, CancellationToken aCancellationToken, IEnumerable<IWatchable<IFavourites>> aFavourites, Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            iWatchableThread.Schedule(() =>
            {
                iDisposeHandler.WhenNotDisposed(() =>
                {
                    if (iFavouritesWatcher != null)
                    {
                        // Disposing the old binding before creating the new one stops the previous
                        // request's favourites from triggering further fetches.
                        iFavouritesWatcher.Dispose();
                        iFavouritesWatcher = null;
                    }
                    iFavouritesWatcher = new AggregateBinding<IFavourites>(
                        aFavourites,
                        () =>
                        {
                            // Fetches started by the binding are allowed one refetch through the
                            // snapshot's last delegate.
                            DoCreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback, true);
                        });
                });
            });
        }

        private void DoCreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn, CancellationToken aCancellationToken, Action<IWatchableSnapshot<IMediaDatum>> aCallback, bool aRetryOnChanged)
        {
            // Invoking aSnapshotFn starts the fetch at once. Both continuations below are attached
            // to that same task.
            Task<ISnapshot<T>> lSnapshotTask = aSnapshotFn();

            // The success continuation runs only when the task ran to completion. It takes the
            // request token, so if the request is already cancelled it is skipped.
            lSnapshotTask.ContinueWith(aTask =>
            {
                iWatchableThread.Schedule(() =>
                {
                    // The token is checked again on the watchable thread, because a newer request
                    // may have cancelled this one between task completion and this scheduled run.
                    if (aCancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    // A null result produces no snapshot and no callback.
                    if (aTask.Result != null)
                    {
                        aCallback(
                            new CachingWatchableSnapshot<T>(
                                iWatchableThread,
                                aTask.Result,
                                aFactoryFn,
                                OnError,
                                () => {
                                    // This delegate is the last argument of
                                    // CachingWatchableSnapshot. Trace: the binding calls
                                    // DoCreateSnapshot with true and produces snapshot A. When A's
                                    // delegate runs, it schedules DoCreateSnapshot with false,
                                    // giving snapshot B. B's delegate then does nothing, so each
                                    // chain refetches at most once.
                                    if (aRetryOnChanged)
                                    {
                                        iWatchableThread.Schedule(() =>
                                        {
                                            if (!aCancellationToken.IsCancellationRequested)
                                            {
                                                DoCreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback, false);
                                            }
                                        });
                                    }
                                }));
                    }
                });
            },
            aCancellationToken,
            TaskContinuationOptions.OnlyOnRanToCompletion,
            TaskScheduler.Default);

            // This continuation takes no token and runs for both faulted and cancelled tasks. Only
            // faults are reported, and only while the request is still current. A cancelled task
            // is silent.
            lSnapshotTask.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    AggregateException lError = t.Exception;
                    if (!aCancellationToken.IsCancellationRequested)
                    {
                        // Only the first inner exception of the AggregateException is passed on.
                        OnError(lError.InnerException);
                    }
                }
            },
            TaskContinuationOptions.NotOnRanToCompletion);
        }

        /// <summary>
        /// The exception's details are not used: every failure becomes eServiceUnavailable. The
        /// handler is read and called on the watchable thread.
        /// </summary>
        private void OnError(Exception aException)
        {
            iWatchableThread.Schedule(() =>
            {
                if (iErrorAction != null)
                {
                    iErrorAction(MediaEndpointSessionError.eServiceUnavailable);
                }
            });
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            iWatchableThread.Assert();
            // The dispose handler is disposed first, so CreateSnapshot work already queued on the
            // watchable thread skips itself through WhenNotDisposed.
            iDisposeHandler.Dispose();

            if(iCancellationTokenSource != null)
            {
                // Cancelling makes in-flight continuations drop their results instead of calling
                // back into a disposed session.
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource = null;
            }

            if(iFavouritesWatcher != null)
            {
                // Releasing the binding stops favourites changes from starting new fetches after
                // disposal.
                iFavouritesWatcher.Dispose();
                iFavouritesWatcher = null;
            }
        }

        #endregion
    }
}

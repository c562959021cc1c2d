/*
 * Turns Tidal browse roots, moods, genres, featured feeds, favourites, searches and album, artist
 * and playlist contents into watchable snapshots of media datums for the UI. Each public request
 * (List, Browse, Match) must run on the watchable thread. It cancels the previous request's token
 * source and creates a new one. It then hands a client call and a projection to CreateSnapshot, or
 * to CreateSortedSnapshot when the result needs ordering. CreateSnapshot builds a binding over
 * favourites watchables whose callback runs DoCreateSnapshot. That method awaits the client task,
 * wraps the result in a CachingWatchableSnapshot and passes it through CreateSnapshotCallback,
 * which stores it as Snapshot and calls the caller back. Containers made by List record their
 * place in the folder tree as the root, level1, level2 and tidalbrowsefeed segments, and Browse
 * reads those segments back to decide what to fetch next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Only one request is live at a time: the shared iCancellationTokenSource, iFavouritesWatcher
    /// and iTidalSnapshot always belong to the most recent List, Browse or Match call, and results
    /// of a superseded call are dropped once its token is cancelled.
    /// </summary>
    class TidalMediaEndpointSession : IMediaEndpointSession, IDisposable
    {
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly TidalClient iClient;
        private readonly TidalMediaDatumFactory iFactory;
        private readonly DisposeHandler iDisposeHandler;
        private readonly ILocalisation iLocalisation;
        private readonly IFavouritesManager iFavouritesManager;
        /// <summary>
        /// Session-wide token; the per-request sources made in Browse and List are linked to it, so
        /// cancelling it also cancels the request in flight.
        /// </summary>
        private readonly CancellationToken iCancellationToken;

        // Tidal requested artwork size for Moods.
        private const uint kArtworkWidthMood = 2048;
        /// <summary>
        /// Read only by GetArtworkUri, which passes this width and height pair for browse roots
        /// whose RootType is "moods".
        /// </summary>
        private const uint kArtworkHeightMood = 330;

        // Tidal requested artwork size for Genres.
        private const uint kArtworkWidthGenre = 1496;
        /// <summary>
        /// Read only by GetArtworkUri, which passes this width and height pair for browse roots
        /// whose RootType is "genres".
        /// </summary>
        private const uint kArtworkHeightGenre = 502;

        // Tidal's root folder identifier.
        private readonly string kRoot = "root";
        // Tidal's first level sub-folder identifier.
        private readonly string kLevel1 = "level1";
        // Tidal's second level sub-folder identifier.
        private readonly string kLevel2 = "level2";
        // Tidal's browse feed identifier for its own root types.
        private readonly string kTidalBrowseFeed = "tidalbrowsefeed";

        /// <summary>
        /// Set through the Error property and invoked by OnError on the watchable thread; while it
        /// is null, reported errors are dropped.
        /// </summary>
        private Action<MediaEndpointSessionError> iErrorAction;
        /// <summary>
        /// Holds the most recent snapshot delivered through CreateSnapshotCallback and stays null
        /// until the first request completes; it is read back by the Snapshot property.
        /// </summary>
        private IWatchableSnapshot<IMediaDatum> iTidalSnapshot;
        /// <summary>
        /// Token source of the current request; every List, Browse and Match cancels it before
        /// replacing it, so the IsCancellationRequested checks in DoCreateSnapshot and
        /// CreateSortedSnapshot discard late results of the earlier request.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;
        /// <summary>
        /// Binding over the favourites watchables of the current request; CreateSnapshot disposes
        /// and replaces it for each new request and Dispose releases it.
        /// </summary>
        private IDisposable iFavouritesWatcher;

        /// <summary>
        /// Only stores its dependencies and creates the dispose handler; no request starts here, so
        /// Snapshot returns null until List, Browse or Match delivers a result.
        /// </summary>
        public TidalMediaEndpointSession(ITagManager aTagManager,
                                            IWatchableThread aWatchableThread,
                                            TidalClient aClient,
                                            ILocalisation aLocalisation,
                                            CancellationToken aCancellationToken,
                                            IFavouritesManager aFavouritesManager,
                                            ohLog.ILog aLog,
                                            TidalMediaDatumFactory aFactory)
        {
            iTagManager = aTagManager;
            iFavouritesManager = aFavouritesManager;
            iWatchableThread = aWatchableThread;
            iClient = aClient;
            iFactory = aFactory;
            iDisposeHandler = new DisposeHandler();
            iLocalisation = aLocalisation;
            iCancellationToken = aCancellationToken;
        }

        // Tidal doesn't support generic search.
        public void Search(string aValue, Action aCallback)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Read under the dispose handler's lock and returns whichever snapshot
        /// CreateSnapshotCallback stored last, which may belong to a request that has since been
        /// superseded or may still be null.
        /// </summary>
        public IWatchableSnapshot<IMediaDatum> Snapshot
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iTidalSnapshot;
                }
            }
        }

        /// <summary>
        /// Container datums are decoded from their path segments: root picks favourites, moods,
        /// featured or genres, level1 and level2 narrow it down. Other datums are told apart by
        /// type tag in the order album, artist, playlist, so a non-container datum carrying both
        /// album and artist tags is browsed as an album. A non-container datum that carries none of
        /// the three tags starts no request, although the previous request has already been
        /// cancelled.
        /// </summary>
        public void Browse(IMediaDatum aDatum, Action aCallback)
        {
            iWatchableThread.Assert();

            // Cancelling first makes every pending continuation of the previous request see its
            // token cancelled, so its results never overwrite the snapshot this call is about to
            // produce.
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }

            // Linked to the session token, so cancelling the session token stops this request as
            // well as the next Browse or List call replacing it.
            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationToken);
            CancellationToken cancellationToken = iCancellationTokenSource.Token;

            EDatumType datumType = iFactory.Support.GetDatumType(aDatum);

            // Browse a container datum.
            if (datumType == EDatumType.eContainer)
            {
                // The root segment is the ETidalBrowseRoot name that List stored under kRoot, for
                // example "genres", and it is parsed back into the enum just below.
                string rootSegment = iFactory.Support.Search(aDatum, kRoot);
                Do.Assert(rootSegment != null);

                ETidalBrowseRoot type;
                Do.Assert(Enum.TryParse<ETidalBrowseRoot>(rootSegment, out type));

                // level1 comes from the children List made: an EDatumType name such as "eAlbum"
                // for favourites and featured, or a Tidal path for moods and genres.
                string level1 = iFactory.Support.Search(aDatum, kLevel1);
                Do.Assert(level1 != null);

                // level2 may be null; for featured and genres a null level2 means this datum is
                // the intermediate folder, so its sub-folders are built instead of fetching leaf
                // items.
                string level2 = iFactory.Support.Search(aDatum, kLevel2);

                // Base tag set for the intermediate folders built below; AppendTagsForLeafType
                // copies it and adds the leaf-type tags, so this array itself is not changed.
                var fakeRootTagType = new ITag[] { iTagManager.System.Folder };

                // Browse to favourites folder.
                if (type == ETidalBrowseRoot.favourites)
                {
                    // The favourites children made by List store an EDatumType name as level1, for
                    // example "eTrack", which selects the case below.
                    EDatumType favouritesType;
                    Do.Assert(Enum.TryParse<EDatumType>(level1, out favouritesType));

                    switch (favouritesType)
                    {
                        // Favourite albums.
                        case EDatumType.eAlbum:
                        {
                            // The favourites watchable goes to the binding that CreateSnapshot
                            // builds, and that binding's callback is what runs the fetch.
                            iFavouritesManager.RefreshAlbums(true);
                            IWatchable<IFavourites>[] favourites = { iFavouritesManager.Albums };

                            CreateSnapshot<IAlbum>(() =>
                            {
                                return iClient.GetUserFavouriteAlbums(null, cancellationToken);
                            },
                            (album) =>
                            {
                                return iFactory.CreateAlbum(aDatum, album);
                            },
                            cancellationToken, 
                            favourites,
                            CreateSnapshotCallback(aCallback
                            ));
                        }
                        break;

                        // Favourite artists.
                        case EDatumType.eArtist:
                        {
                            iFavouritesManager.RefreshArtists(true);
                            IWatchable<IFavourites>[] favourites = { iFavouritesManager.Artists };

                            CreateSnapshot<IArtist>(() =>
                            {
                                return iClient.GetUserFavouriteArtists(null, cancellationToken);
                            },
                            (artist) =>
                            {
                                return iFactory.CreateArtist(aDatum, artist);
                            },
                            cancellationToken,
                            favourites,
                            CreateSnapshotCallback(aCallback
                            ));
                        }
                        break;

                        // Favourite or user playlists.
                        case EDatumType.ePlaylist:
                        {
                            iFavouritesManager.RefreshPlaylists(true);
                            IWatchable<IFavourites>[] favourites = { iFavouritesManager.Playlists };

                            // List gives both the favourite playlists and the user playlists
                            // folders the same level1 value "ePlaylist", so the localised title is
                            // the only thing that tells them apart; a title matching neither goes
                            // to the user playlists branch.
                            var title = aDatum[iTagManager.Container.Title].Value;

                            // Favourites playlists.
                            if (title == iLocalisation.FavouritePlaylists)
                            {
                                CreateSnapshot<IPlaylist>(() =>
                                {
                                    return iClient.GetUserFavouritePlaylists(null, cancellationToken);
                                },
                                (playlist) =>
                                {
                                    return iFactory.CreatePlaylist(aDatum, playlist);
                                },
                                cancellationToken, 
                                favourites,
                                CreateSnapshotCallback(aCallback
                                ));
                            }
                            // User playlists.
                            else
                            {
                                CreateSnapshot<IPlaylist>(() =>
                                {
                                    return iClient.GetUserPlaylists(null, cancellationToken);
                                },
                                (playlist) =>
                                {
                                    return iFactory.CreatePlaylist(aDatum, playlist);
                                },
                                cancellationToken,
                                favourites,
                                CreateSnapshotCallback(aCallback
                                ));
                            }
                        }
                        break;

                        // Favourite tracks.
                        case EDatumType.eTrack:
                        {
                            iFavouritesManager.RefreshTracks(true);
                            IWatchable<IFavourites>[] favourites = { iFavouritesManager.Tracks };

                            CreateSnapshot<ITrack>(() =>
                            {
                                return iClient.GetUserFavouriteTracks(null, cancellationToken);
                            },
                            (track) =>
                            {
                                return iFactory.CreateTrack(aDatum, track);
                            },
                            cancellationToken,
                            favourites,
                            CreateSnapshotCallback(aCallback
                            ));
                        }
                        break;
                        default:
                        {
                            Do.Assert(false);
                        }
                        break;
                    }
                }
                // Browse to moods folder.
                else if (type == ETidalBrowseRoot.moods)
                {
                    // For a mood, level1 is the mood's Tidal path, so this lists playlists through
                    // BrowsePlaylists with "moods" as root and that path.
                    BrowseLeafType(aDatum, rootSegment, level1, EDatumType.ePlaylist, cancellationToken, aCallback);
                }
                // Browse to featured folder.
                else if (type == ETidalBrowseRoot.featured)
                {
                    // Here level1 is the EDatumType name written by the featured branch of List,
                    // for example "eAlbum", and it filters which feed sections are offered.
                    EDatumType leafType;
                    Do.Assert(Enum.TryParse<EDatumType>(level1, out leafType));

                    // With no level2, the result is the list of featured and rising sections that
                    // hold the chosen leaf type, built in one background task.
                    if (level2 == null)
                    {
                        CreateSnapshot<IMediaDatum>(() =>
                        {
                            // StartNew moves the blocking Wait and WaitAny calls off the watchable
                            // thread; anything thrown inside faults this task, and
                            // DoCreateSnapshot's fault continuation then reports it.
                            return Task.Factory.StartNew<ISnapshot<IMediaDatum>>(() =>
                            {
                                // Featured items.
                                Task<ISnapshot<IBrowseRoot>> task = iClient.GetBrowseRoots("featured", cancellationToken);
                                // Wait rethrows a faulted client task as an AggregateException,
                                // which faults the surrounding StartNew task.
                                task.Wait();
                                ISnapshot<IBrowseRoot> snapshot = task.Result;

                                IFragment<IBrowseRoot> featuredFragment = null;
                                using (AutoResetEvent waitHandle = new AutoResetEvent(false))
                                {
                                    // Read reports through callbacks, so the event turns it back
                                    // into a sequential step. A cancelled read calls back
                                    // nothing, so the wait also ends when the token is cancelled.
                                    snapshot.Read(0, snapshot.Total, cancellationToken,
                                        (fragment) =>
                                        {
                                            featuredFragment = fragment;
                                            waitHandle.Set();
                                        },
                                        (exception) =>
                                        {
                                            // Timeout exception error.
                                            OnError(exception);
                                            waitHandle.Set();
                                        },
                                        () => 
                                        {
                                            // Cancelled List.
                                        }
                                    );

                                    // Returns once the read has called back through its fragment
                                    // or error handler or the request's token is cancelled,
                                    // whichever comes first.
                                    WaitHandle.WaitAny(new[] { waitHandle, cancellationToken.WaitHandle });
                                }

                                // New and Rising items.
                                task = iClient.GetBrowseRoots("rising", cancellationToken);
                                task.Wait();
                                snapshot = task.Result;

                                IFragment<IBrowseRoot> risingFragment = null;
                                using (AutoResetEvent waitHandle = new AutoResetEvent(false))
                                {
                                    snapshot.Read(0, snapshot.Total, cancellationToken,
                                        (fragment) =>
                                        {
                                            risingFragment = fragment;
                                            waitHandle.Set();
                                        },
                                        (exception) =>
                                        {
                                            // Timeout exception error.
                                            OnError(exception);
                                            waitHandle.Set();
                                        },
                                        () => 
                                        {
                                            // Cancelled List.
                                        }
                                    );

                                    // Same wait as for the featured read: it ends on the read's
                                    // callback or on cancellation of the request.
                                    WaitHandle.WaitAny(new[] { waitHandle, cancellationToken.WaitHandle });
                                }

                                // The container built here has "featured" as its kTidalBrowseFeed
                                // segment, so every section created under it carries the feed name
                                // that Browse later reads back when level2 is present.
                                IMediaDatum fakeRootDatum = iFactory.CreateContainer(aDatum,
                                                                   kTidalBrowseFeed,
                                                                   "featured",
                                                                   aDatum[iTagManager.Container.Title].Value,
                                                                   string.Empty,
                                                                   fakeRootTagType);

                                // Keeps the featured sections that offer the chosen leaf type, for
                                // example only roots with HasAlbums when leafType is eAlbum. Each
                                // one becomes a container whose level2 is the section path and
                                // whose title is the section name.
                                List<IMediaDatum> childList = featuredFragment.Data.Where(root => (root.HasAlbums && leafType == EDatumType.eAlbum) ||
                                                                                                    (root.HasArtists && leafType == EDatumType.eArtist) ||
                                                                                                    (root.HasPlaylists && leafType == EDatumType.ePlaylist) ||
                                                                                                    (root.HasTracks && leafType == EDatumType.eTrack)).
                                                            Select(root => iFactory.CreateContainer(fakeRootDatum,
                                                                                                    kLevel2,
                                                                                                    root.Path,
                                                                                                    root.Name,
                                                                                                    GetArtworkUri(root),
                                                                                                    AppendTagsForLeafType(leafType, fakeRootTagType))).
                                                            ToList();

                                // Rebuilt with "rising" as the feed segment, so the rising section
                                // browses against the rising feed rather than the featured one.
                                fakeRootDatum = iFactory.CreateContainer(aDatum,
                                                   kTidalBrowseFeed,
                                                   "rising",
                                                   aDatum[iTagManager.Container.Title].Value,
                                                   string.Empty,
                                                   fakeRootTagType);

                                // From the rising feed only the section whose path is "new" is
                                // kept, and only when it offers the leaf type; it is titled with
                                // the fixed text "Rising".
                                childList.AddRange(risingFragment.Data.Where(root => root.Path == "new" && ((root.HasAlbums && leafType == EDatumType.eAlbum) ||
                                                                                                    (root.HasArtists && leafType == EDatumType.eArtist) ||
                                                                                                    (root.HasPlaylists && leafType == EDatumType.ePlaylist) ||
                                                                                                    (root.HasTracks && leafType == EDatumType.eTrack))).
                                                            Select(root => iFactory.CreateContainer(fakeRootDatum,
                                                                                                    kLevel2,
                                                                                                    root.Path,
                                                                                                    "Rising",
                                                                                                    GetArtworkUri(root),
                                                                                                    AppendTagsForLeafType(leafType, fakeRootTagType))));

                                // Featured sections come first in the list, followed by at most
                                // one rising section.
                                return new ListSnapshot<IMediaDatum>(childList);
                            });
                        },
                        (datum) => 
                        {
                            // The items are already media datums, so the projection passes them
                            // through unchanged.
                            return datum;
                        },
                        cancellationToken, 
                        null,
                        CreateSnapshotCallback(aCallback
                        ));
                    }
                    else
                    {
                        // With level2 present, the feed name comes from this datum's
                        // kTidalBrowseFeed segment and level2 is the section path. For example,
                        // feed "rising", level2 "new" and leaf type eAlbum lead to
                        // BrowseAlbums("rising", "new").
                        BrowseLeafType(aDatum, iFactory.Support.Search(aDatum, kTidalBrowseFeed), level2, leafType, cancellationToken, aCallback);
                        return;
                    }
                }
                // Browse to genres folder.
                else
                {
                    // Genres is the only root left after favourites, moods and featured, and it
                    // expects level1 to be a genre path.
                    Do.Assert(type == ETidalBrowseRoot.genres);

                    // With no level2, this genre shows one tab for each content type it offers.
                    if (level2 == null)
                    {
                        CreateSnapshot<IMediaDatum>(() =>
                        {
                            return Task.Factory.StartNew<ISnapshot<IMediaDatum>>(() =>
                            {
                                // Genre items.
                                Task<ISnapshot<IBrowseRoot>> task = iClient.GetBrowseRoots(rootSegment, cancellationToken);
                                task.Wait();
                                ISnapshot<IBrowseRoot> snapshot = task.Result;

                                IFragment<IBrowseRoot> fragment = null;
                                using (AutoResetEvent waitHandle = new AutoResetEvent(false))
                                {
                                    snapshot.Read(0, snapshot.Total, cancellationToken,
                                        (frag) =>
                                        {
                                            fragment = frag;
                                            waitHandle.Set();
                                        },
                                        (exception) =>
                                        {
                                            // Timeout exception error.
                                            OnError(exception);
                                            waitHandle.Set();
                                        },
                                        () => 
                                        {
                                            // Cancelled List.
                                        }
                                    );

                                    WaitHandle.WaitAny(new[] { waitHandle, cancellationToken.WaitHandle });
                                }

                                // Single throws when no root, or more than one, has this path; the
                                // exception faults the background task and is reported through
                                // DoCreateSnapshot.
                                var genre = fragment.Data.Where(item => item.Path == level1).Single();

                                IList<IMediaDatum> children = new List<IMediaDatum>();

                                // Each tab reuses the genre datum's own artwork rather than
                                // fetching any new artwork.
                                var artwork = aDatum[iTagManager.Container.Artwork].Value;

                                // Browse albums.
                                if (genre.HasAlbums == true)
                                {
                                    children.Add(iFactory.CreateContainer(aDatum,
                                                                        kLevel2,
                                                                        EDatumType.eAlbum.ToString(),
                                                                        iLocalisation.AlbumTab,
                                                                        artwork,
                                                                        AppendTagsForLeafType(EDatumType.eAlbum, fakeRootTagType)));
                                }

                                // Browse artists.
                                if (genre.HasArtists == true)
                                {
                                    children.Add(iFactory.CreateContainer(aDatum,
                                                                        kLevel2,
                                                                        EDatumType.eArtist.ToString(),
                                                                        iLocalisation.ArtistTab,
                                                                        artwork,
                                                                        AppendTagsForLeafType(EDatumType.eArtist, fakeRootTagType)));
                                }

                                // Browse playlists.
                                if (genre.HasPlaylists == true)
                                {
                                    children.Add(iFactory.CreateContainer(aDatum,
                                                                        kLevel2,
                                                                        EDatumType.ePlaylist.ToString(),
                                                                        iLocalisation.PlaylistTab,
                                                                        artwork,
                                                                        AppendTagsForLeafType(EDatumType.ePlaylist, fakeRootTagType)));
                                }

                                // Browse tracks.
                                if (genre.HasTracks == true)
                                {
                                    children.Add(iFactory.CreateContainer(aDatum,
                                                                        kLevel2,
                                                                        EDatumType.eTrack.ToString(),
                                                                        iLocalisation.TrackTab,
                                                                        artwork,
                                                                        AppendTagsForLeafType(EDatumType.eTrack, fakeRootTagType)));
                                }

                                return new ListSnapshot<IMediaDatum>(children);
                            });
                        },
                        (datum) => 
                        {
                            return datum;
                        },
                        cancellationToken,
                        null,
                        CreateSnapshotCallback(aCallback
                        ));
                    }
                    else
                    {
                        // level2 holds the tab's EDatumType name and level1 still holds the genre
                        // path, so an albums tab of a genre becomes BrowseAlbums("genres", genre
                        // path).
                        EDatumType leafType;
                        Do.Assert(Enum.TryParse<EDatumType>(level2, out leafType));

                        BrowseLeafType(aDatum, rootSegment, level1, leafType, cancellationToken, aCallback);
                        return;
                    }
                }
            }
            // Browse an album.
            else if (aDatum.Type.Contains(iTagManager.Audio.Album) == true)
            {
                // Both the album and its tracks can be favourites, so both watchables are handed
                // to the binding built in CreateSnapshot.
                iFavouritesManager.RefreshAlbums(false);
                iFavouritesManager.RefreshTracks(false);
                var favourites = new IWatchable<IFavourites>[] { iFavouritesManager.Albums, iFavouritesManager.Tracks };

                CreateSortedSnapshot<ITrack>(() =>
                {
                    // The key id is parsed as a number inside the lambda. A non-numeric id throws
                    // when DoCreateSnapshot invokes it, and that method's catch block handles the
                    // exception.
                    return iClient.GetAlbumTracks(uint.Parse(iFactory.Support.GetKeyId(aDatum)), cancellationToken);
                },
                (track) =>
                {
                    return iFactory.CreateTrack(aDatum, track);
                },
                new AlbumTrackComparer(iTagManager),
                cancellationToken,
                favourites,
                CreateSnapshotCallback(aCallback
                ));
            }
            // Browse an artist.
            else if (aDatum.Type.Contains(iTagManager.Audio.Artist) == true)
            {
                iFavouritesManager.RefreshArtists(false);
                var favourites = new IWatchable<IFavourites>[] { iFavouritesManager.Artists };

                // The artist's albums are fetched with no album type filter and ordered by
                // ArtistAlbumComparer before the caller's callback runs.
                CreateSortedSnapshot<IAlbum>(() =>
                {
                    return iClient.GetArtistAlbums(uint.Parse(iFactory.Support.GetKeyId(aDatum)),
                                                   EAlbumTypeFilter.ALL,
                                                   cancellationToken);
                },
                (album) =>
                {
                    return iFactory.CreateAlbum(aDatum, album, iFactory.Support.GetKeyId(aDatum));
                },
                new ArtistAlbumComparer(iTagManager),
                cancellationToken,
                favourites,
                CreateSnapshotCallback(aCallback
                ));
            }
            // Browse a playlist.
            else if (aDatum.Type.Contains(iTagManager.Playlist.Playlist) == true)
            {
                iFavouritesManager.RefreshPlaylists(false);
                iFavouritesManager.RefreshTracks(false);
                var favourites = new IWatchable<IFavourites>[] { iFavouritesManager.Playlists, iFavouritesManager.Tracks };

                // Playlist tracks are not sorted, so they keep the order the client returns;
                // unlike albums and artists, the key id is passed as a string.
                CreateSnapshot<ITrack>(() =>
                {
                    return iClient.GetPlaylistTracks(iFactory.Support.GetKeyId(aDatum), cancellationToken);
                },
                (track) =>
                {
                    return iFactory.CreateTrack(aDatum, track, false);
                },
                cancellationToken,
                favourites,
                CreateSnapshotCallback(aCallback
                ));
            }
        }

        /// <summary>
        /// Copies the container tags and then appends the tags of the leaf type. For example,
        /// eArtist with [Folder] gives [Folder, Artist, Album], and eTrack adds nothing. A null or
        /// empty container tag list yields only the leaf tags.
        /// </summary>
        private ITag[] AppendTagsForLeafType(EDatumType aLeafType, params ITag[] aContainerTags)
        {
            List<ITag> tags = new List<ITag>();

            if (aContainerTags != null &&
                aContainerTags.Length > 0)
            {
                tags.AddRange(aContainerTags);
            }

            switch (aLeafType)
            {
                case EDatumType.eAlbum:
                {
                    tags.Add(iTagManager.Audio.Album);
                }
                break;
                case EDatumType.eArtist:
                {
                    tags.Add(iTagManager.Audio.Artist);
                    tags.Add(iTagManager.Audio.Album);
                }
                break;
                case EDatumType.ePlaylist:
                {
                    tags.Add(iTagManager.Playlist.Playlist);
                }
                break;
            }

            return tags.ToArray();
        }

        /// <summary>
        /// Maps a leaf type to the matching client Browse call with aRoot and aPath, and builds
        /// every result as a child of aDatum. The same token bounds both the fetch and the
        /// delivery, and each case hands its favourites watchable to the binding.
        /// </summary>
        private void BrowseLeafType(IMediaDatum aDatum,
                                    string aRoot,
                                    string aPath,
                                    EDatumType aDatumType,
                                    CancellationToken aToken,
                                    Action aCallback)
        {
            switch (aDatumType)
            {
                case EDatumType.eAlbum:
                {
                    iFavouritesManager.RefreshAlbums(false);
                    var favourites = new IWatchable<IFavourites>[] { iFavouritesManager.Albums };

                    CreateSnapshot<IAlbum>(() =>
                    {
                        return iClient.BrowseAlbums(aRoot, aPath, aToken);
                    },
                    (item) =>
                    {
                        return iFactory.CreateAlbum(aDatum, item);
                    },
                    aToken,
                    favourites,
                    CreateSnapshotCallback(aCallback
                    ));
                }
                break;
                case EDatumType.eArtist:
                {
                    iFavouritesManager.RefreshArtists(false);
                    var favourites = new IWatchable<IFavourites>[] { iFavouritesManager.Artists };

                    CreateSnapshot<IArtist>(() =>
                    {
                        return iClient.BrowseArtists(aRoot, aPath, aToken);
                    },
                    (item) =>
                    {
                        return iFactory.CreateArtist(aDatum, item);
                    },
                    aToken,
                    favourites,
                    CreateSnapshotCallback(aCallback
                    ));
                }
                break;
                case EDatumType.ePlaylist:
                {
                    iFavouritesManager.RefreshPlaylists(false);
                    var favourites = new IWatchable<IFavourites>[] { iFavouritesManager.Playlists };

                    CreateSnapshot<IPlaylist>(() =>
                    {
                        return iClient.BrowsePlaylists(aRoot, aPath, aToken);
                    },
                    (item) =>
                    {
                        return iFactory.CreatePlaylist(aDatum, item);
                    },
                    aToken,
                    favourites,
                    CreateSnapshotCallback(aCallback
                    ));
                }
                break;
                case EDatumType.eTrack:
                {
                    iFavouritesManager.RefreshTracks(false);
                    var favourites = new IWatchable<IFavourites>[] { iFavouritesManager.Tracks };

                    CreateSnapshot<ITrack>(() =>
                    {
                        return iClient.BrowseTracks(aRoot, aPath, aToken);
                    },
                    (item) =>
                    {
                        return iFactory.CreateTrack(aDatum, item);
                    },
                    aToken,
                    favourites,
                    CreateSnapshotCallback(aCallback
                    ));
                }
                break;
                default:
                {
                    Do.Assert(false);
                }
                break;
            }
        }

        /// <summary>
        /// Picks the artwork size from the root's RootType, so "genres" asks for 1496 by 502 and
        /// "moods" for 2048 by 330. Any other root type gets an empty string.
        /// </summary>
        private string GetArtworkUri(IBrowseRoot aRoot)
        {
            string artworkUri = string.Empty;

            switch (aRoot.RootType)
            {
                case "genres":
                {
                    artworkUri = aRoot.ArtworkUri(kArtworkWidthGenre, kArtworkHeightGenre);
                }
                break;
                case "moods":
                {
                    artworkUri = aRoot.ArtworkUri(kArtworkWidthMood, kArtworkHeightMood);
                }
                break;
            }

            return artworkUri;
        }

        /// <summary>
        /// Write-only; each assignment replaces the previous handler, and OnError reads whichever
        /// handler is set when its scheduled action runs.
        /// </summary>
        public Action<MediaEndpointSessionError> Error
        {
            set
            {
                iErrorAction = value;
            }
        }

        public void Link(ITag aTag, string aValue, Action aCallback)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Maps the tag List receives to a top-level root: Realm gives featured, Genre gives
        /// genres, Playlist gives moods, and Path gives favourites.
        /// </summary>
        private ETidalBrowseRoot GetListRoot(ITag aTag)
        {
            if (aTag == iTagManager.System.Realm)
            {
                return ETidalBrowseRoot.featured;
            }

            if (aTag == iTagManager.Audio.Genre)
            {
                return ETidalBrowseRoot.genres;
            }

            if (aTag == iTagManager.Playlist.Playlist)
            {
                return ETidalBrowseRoot.moods;
            }

            if (aTag == iTagManager.System.Path)
            {
                return ETidalBrowseRoot.favourites;
            }

            Do.Assert(false);
            return (ETidalBrowseRoot)(-1);
        }

        /// <summary>
        /// Builds the top-level folders under one root. Featured and favourites produce fixed or
        /// merged tab lists, while genres and moods list Tidal's browse roots. Like Browse, it
        /// cancels the previous request first and must run on the watchable thread.
        /// </summary>
        public void List(ITag aTag, Action aCallback)
        {
            iWatchableThread.Assert();

            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }

            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationToken);
            CancellationToken cancellationToken = iCancellationTokenSource.Token;

            var rootType = GetListRoot(aTag);

            // The root container stores the root name under kRoot, so every child built beneath it
            // carries the segment that Browse parses back into ETidalBrowseRoot.
            IMediaDatum fakeRootDatum = iFactory.CreateContainer(null,
                                                   kRoot,
                                                   rootType.ToString(),
                                                   rootType.ToString(),
                                                   null);

            // Create list for sub-folders of top-level "Featured" container.
            if (rootType == ETidalBrowseRoot.featured)
            {
                // Reads both the featured and the rising feeds and offers at most one tab for each
                // content type found in either feed.
                CreateSnapshot<IMediaDatum>(() =>
                {
                    return Task.Factory.StartNew<ISnapshot<IMediaDatum>>(() =>
                    {
                        // Featured items.
                        Task<ISnapshot<IBrowseRoot>> task = iClient.GetBrowseRoots("featured", cancellationToken);
                        task.Wait();
                        ISnapshot<IBrowseRoot> snapshot = task.Result;

                        IFragment<IBrowseRoot> featuredFragment = null;
                        using (AutoResetEvent waitHandle = new AutoResetEvent(false))
                        {
                            snapshot.Read(0, snapshot.Total, cancellationToken,
                                (fragment) =>
                                {
                                    featuredFragment = fragment;
                                    waitHandle.Set();
                                },
                                (exception) =>
                                {
                                    // Timeout exception error.
                                    OnError(exception);
                                    waitHandle.Set();
                                },
                                () => 
                                {
                                    // Cancelled List.
                                }
                            );

                            WaitHandle.WaitAny(new[] { waitHandle, cancellationToken.WaitHandle });
                        }

                        // New and Rising items.
                        task = iClient.GetBrowseRoots("rising", cancellationToken);
                        task.Wait();
                        snapshot = task.Result;

                        IFragment<IBrowseRoot> risingFragment = null;
                        using (AutoResetEvent waitHandle = new AutoResetEvent(false))
                        {
                            snapshot.Read(0, snapshot.Total, cancellationToken,
                                (fragment) =>
                                {
                                    risingFragment = fragment;
                                    waitHandle.Set();
                                },
                                (exception) =>
                                {
                                    // Timeout exception error.
                                    OnError(exception);
                                    waitHandle.Set();
                                },
                                () => 
                                {
                                    // Cancelled List.
                                }
                            );

                            WaitHandle.WaitAny(new[] { waitHandle, cancellationToken.WaitHandle });
                        }

                        // Featured roots come before rising roots, which sets the order in which
                        // the tabs are first seen.
                        var aggregateFragments = new List<IBrowseRoot>(featuredFragment.Data);
                        aggregateFragments.AddRange(risingFragment.Data);

                        List<IMediaDatum> childList = new List<IMediaDatum>();

                        // These flags ensure each tab is added only once. For example, roots [A:
                        // albums and tracks, B: playlists and albums] give Albums, Tracks,
                        // Playlists.
                        bool doneAlbums = false;
                        bool doneArtists = false;
                        bool donePlaylists = false;
                        bool doneTracks = false;

                        foreach (var root in aggregateFragments)
                        {
                            if (root.HasAlbums == true && doneAlbums == false)
                            {
                                var tags = new[] { iTagManager.Container.Title, iTagManager.System.Folder, iTagManager.Audio.Album };

                                // The tab's level1 is the EDatumType name, which Browse parses as
                                // the leaf type for the featured root.
                                childList.Add(iFactory.CreateContainer(fakeRootDatum,
                                                                       kLevel1,
                                                                       EDatumType.eAlbum.ToString(),
                                                                       iLocalisation.AlbumTab,
                                                                       string.Empty,
                                                                       tags));

                                doneAlbums = true;
                            }

                            if (root.HasArtists == true && doneArtists == false)
                            {
                                var tags = new[] { iTagManager.Container.Title, 
                                                    iTagManager.System.Folder, 
                                                    iTagManager.Audio.Artist, 
                                                    iTagManager.Audio.Album };
                                    
                                childList.Add(iFactory.CreateContainer(fakeRootDatum,
                                                                       kLevel1,
                                                                       EDatumType.eArtist.ToString(),
                                                                       iLocalisation.ArtistTab,
                                                                       string.Empty,
                                                                       tags));

                                doneArtists = true;
                            }

                            if (root.HasPlaylists == true && donePlaylists == false)
                            {
                                var tags = new[] { iTagManager.Container.Title, iTagManager.System.Folder, iTagManager.Playlist.Playlist };

                                childList.Add(iFactory.CreateContainer(fakeRootDatum,
                                                                        kLevel1,
                                                                        EDatumType.ePlaylist.ToString(),
                                                                        iLocalisation.PlaylistTab,
                                                                        string.Empty,
                                                                        tags));

                                donePlaylists = true;
                            }

                            if (root.HasTracks == true && doneTracks == false)
                            {
                                // The tracks tab gets no leaf tag, matching AppendTagsForLeafType,
                                // which adds none for eTrack.
                                var tags = new[] { iTagManager.Container.Title, iTagManager.System.Folder };
                                    
                                childList.Add(iFactory.CreateContainer(fakeRootDatum,
                                                                       kLevel1,
                                                                       EDatumType.eTrack.ToString(),
                                                                       iLocalisation.TrackTab,
                                                                       string.Empty,
                                                                       tags));

                                doneTracks = true;
                            }
                        }

                        return new ListSnapshot<IMediaDatum>(childList);
                    });
                },
                (aDatum) => 
                {
                    return aDatum;
                },
                cancellationToken, 
                null,
                CreateSnapshotCallback(aCallback
                ));
            }
            // Create list for sub-folders of top-level "Your Activity" container.
            else if (rootType == ETidalBrowseRoot.favourites)
            {
                // Favourites needs no network call; the five folders are fixed and are built in a
                // background task only to fit the CreateSnapshot pattern.
                CreateSnapshot<IMediaDatum>(() =>
                {
                    return Task.Factory.StartNew<ISnapshot<IMediaDatum>>(() =>
                    {
                        List<IMediaDatum> childList = new List<IMediaDatum>()
                        {
                            iFactory.CreateContainer(fakeRootDatum,
                                                   kLevel1,
                                                   EDatumType.eAlbum.ToString(),
                                                   iLocalisation.FavouriteAlbums,
                                                   string.Empty,
                                                   new[] { iTagManager.Container.Title, iTagManager.Audio.Album }),

                            iFactory.CreateContainer(fakeRootDatum,
                                                   kLevel1,
                                                   EDatumType.eArtist.ToString(),
                                                   iLocalisation.FavouriteArtists,
                                                   string.Empty,
                                                   new[] { 
                                                   iTagManager.Container.Title, 
                                                   iTagManager.Audio.Artist, 
                                                   iTagManager.Audio.Album }),

                            iFactory.CreateContainer(fakeRootDatum,
                                                   kLevel1,
                                                   EDatumType.ePlaylist.ToString(),
                                                   iLocalisation.FavouritePlaylists,
                                                   string.Empty,
                                                   new[] { iTagManager.Container.Title, iTagManager.Playlist.Playlist }),

                            iFactory.CreateContainer(fakeRootDatum,
                                                   kLevel1,
                                                   EDatumType.eTrack.ToString(),
                                                   iLocalisation.FavouriteTracks,
                                                   string.Empty,
                                                   new[] { iTagManager.Container.Title }),

                            iFactory.CreateContainer(fakeRootDatum,
                                                   kLevel1,
                                                   EDatumType.ePlaylist.ToString(),
                                                   iLocalisation.UserPlaylists,
                                                   string.Empty,
                                                   new[] { iTagManager.Container.Title, iTagManager.Playlist.Playlist })
                        };

                        return new ListSnapshot<IMediaDatum>(childList);
                    });
                },
                (aDatum) => 
                {
                    return aDatum;
                },
                cancellationToken, 
                null,
                CreateSnapshotCallback(aCallback
                ));
            }
            else
            {
                // For genres and moods, each Tidal browse root becomes a level1 container keyed by
                // its path. Genre entries are tagged as folders, while mood entries are tagged as
                // playlists because Browse lists playlists directly under a mood.
                CreateSnapshot<IBrowseRoot>(() =>
                {
                    // Tidal's browse root containers "genres" or "moods".
                    return iClient.GetBrowseRoots(rootType.ToString(), cancellationToken);
                },
                (browseRoot) =>
                {
                    ITag[] tags = null;
                    if (rootType == ETidalBrowseRoot.genres)
                    {
                        tags = new[] { iTagManager.Audio.Genre, iTagManager.System.Folder };
                    }
                    else
                    {
                        tags = new[] { iTagManager.Container.Title, iTagManager.Playlist.Playlist };
                    }
                     
                    var artworkUri = GetArtworkUri(browseRoot);

                    return iFactory.CreateContainer(fakeRootDatum,
                                                   kLevel1,
                                                   browseRoot.Path,
                                                   browseRoot.Name,
                                                   artworkUri,
                                                   tags);
                },
                cancellationToken, 
                null,
                CreateSnapshotCallback(aCallback
                ));
            }
        }

        /// <summary>
        /// Searches Tidal for the given text by tag and builds each result with no parent datum. A
        /// tag that matches none of the four cases starts no request, even though the previous
        /// request has already been cancelled.
        /// </summary>
        public void Match(ITag aTag, string aValue, Action aCallback)
        {
            iWatchableThread.Assert();

            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }

            // Unlike Browse and List, this source is not linked to the session token, so only a
            // later request or Dispose cancels it.
            iCancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = iCancellationTokenSource.Token;

            if (aTag == iTagManager.Audio.Track)
            {
                iFavouritesManager.RefreshTracks(false);
                var favourites = new IWatchable<IFavourites>[] { iFavouritesManager.Tracks };

                CreateSnapshot<ITrack>(() =>
                {
                    return iClient.SearchTracks(aValue, cancellationToken);
                },
                (track) =>
                {
                    return iFactory.CreateTrack(null, track);
                },
                cancellationToken,
                favourites,
                CreateSnapshotCallback(aCallback
                ));
            }
            else if (aTag == iTagManager.Audio.Album)
            {
                iFavouritesManager.RefreshAlbums(false);
                var favourites = new IWatchable<IFavourites>[] { iFavouritesManager.Albums };

                CreateSnapshot<IAlbum>(() =>
                {
                    return iClient.SearchAlbums(aValue, cancellationToken);
                },
                (album) =>
                {
                    return iFactory.CreateAlbum(null, album);
                },
                cancellationToken,
                favourites,
                CreateSnapshotCallback(aCallback
                ));
            }
            else if (aTag == iTagManager.Audio.Artist)
            {
                iFavouritesManager.RefreshArtists(false);
                var favourites = new IWatchable<IFavourites>[] { iFavouritesManager.Artists };

                CreateSnapshot<IArtist>(() =>
                {
                    return iClient.SearchArtists(aValue, cancellationToken);
                },
                (artist) =>
                {
                    return iFactory.CreateArtist(null, artist);
                },
                cancellationToken,
                favourites,
                CreateSnapshotCallback(aCallback
                ));
            }
            else if (aTag == iTagManager.Playlist.Playlist)
            {
                iFavouritesManager.RefreshPlaylists(false);
                var favourites = new IWatchable<IFavourites>[] { iFavouritesManager.Playlists };

                CreateSnapshot<IPlaylist>(() =>
                {
                    return iClient.SearchPlaylists(aValue, cancellationToken);
                },
                (playlist) =>
                {
                    return iFactory.CreatePlaylist(null, playlist);
                },
                cancellationToken,
                favourites,
                CreateSnapshotCallback(aCallback
                ));
            }
        }

        /// <summary>
        /// Stores the delivered snapshot on the watchable thread before calling the caller, so
        /// Snapshot already returns the new data when aCallback runs.
        /// </summary>
        private Action<IWatchableSnapshot<IMediaDatum>> CreateSnapshotCallback(Action aCallback)
        {
            return (snapshot) =>
            {
                iWatchableThread.Assert();

                // Save off the snapshot here, so we can access it in other locations
                // without caring which snapshot is being passed to this callback.
                iTidalSnapshot = snapshot;

                aCallback();
            };
        }

        /// <summary>
        /// Inserts a sort between snapshot creation and delivery: the unsorted snapshot is sorted
        /// with aComparer, and the result goes back to the watchable thread. It reaches the caller
        /// only if the request is still current.
        /// </summary>
        private void CreateSortedSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn,
                                             Func<T, IMediaDatum> aFactoryFn,
                                             IComparer<IMediaDatum> aComparer,
                                             CancellationToken aCancellationToken,
                                             IEnumerable<IWatchable<IFavourites>> aFavourites,
                                             Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            Action<IWatchableSnapshot<IMediaDatum>> cacheSnapshotCb = (aSnapshot) =>
            {
                // Retain the unsorted snapshot here, so it can be sorted.
                Task<IWatchableSnapshot<IMediaDatum>> sortTask = aSnapshot.Sort(aComparer, aCancellationToken);
                // NotOnCanceled with the token skips delivery when the sort is cancelled, or when
                // the token is cancelled before the continuation is scheduled.
                sortTask.ContinueWith((task) =>
                {
                    // The continuation runs on the default scheduler, so delivery is moved back to
                    // the watchable thread, where the cancellation check is repeated just before
                    // aCallback.
                    iWatchableThread.Schedule(() =>
                    {
                        if (aCancellationToken.IsCancellationRequested == false)
                        {
                            aCallback(task.Result);
                        }
                    });

                }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
            };

            // The sorting wrapper takes the caller's callback slot, so DoCreateSnapshot hands it
            // the unsorted snapshot first.
            CreateSnapshot<T>(aSnapshotFn, aFactoryFn, aCancellationToken, aFavourites, cacheSnapshotCb);
        }

        private void CreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn,
                                       Func<T, IMediaDatum> aFactoryFn,
                                       CancellationToken aCancellationToken,
                                       IEnumerable<IWatchable<IFavourites>> aFavourites,
                                       Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            // Scheduled on the watchable thread and wrapped in the dispose handler, so the binding
            // is only replaced while the session has not been disposed.
            iWatchableThread.Schedule(() =>
            {
                iDisposeHandler.WhenNotDisposed(() =>
                {
                    // Disposing the previous binding first keeps a superseded request's favourites
                    // from starting its fetch again.
                    if (iFavouritesWatcher != null)
                    {
                        iFavouritesWatcher.Dispose();
                        iFavouritesWatcher = null;
                    }

                    // The fetch itself runs from the binding's callback with retry allowed, rather
                    // than being called directly here.
                    iFavouritesWatcher = new AggregateBinding<IFavourites>(aFavourites,
                    () =>
                    {
                        DoCreateSnapshot<T>(aSnapshotFn,
                                    aFactoryFn,
                                    aCancellationToken,
                                    aCallback,
                                    true);
                    });
                });
            });
        }

        /// <summary>
        /// Starts the fetch and attaches two continuations: one for success, which delivers a
        /// caching snapshot, and one for failure, which reports the error. aRetryOnChanged is true
        /// only on the first attempt, and retries pass false, so each attempt leads to at most one
        /// further fetch.
        /// </summary>
        private void DoCreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn,
                                         Func<T, IMediaDatum> aFactoryFn,
                                         CancellationToken aCancellationToken,
                                         Action<IWatchableSnapshot<IMediaDatum>> aCallback,
                                         bool aRetryOnChanged)
        {
            try
            {
                // The fetch lambda runs synchronously, so an exception thrown before it returns a
                // task, such as a failed uint.Parse, lands in the catch block below.
                Task<ISnapshot<T>> task = aSnapshotFn();

                // OnlyOnRanToCompletion with the token runs this continuation only for a
                // successful fetch whose request has not been cancelled before scheduling.
                task.ContinueWith((aTask) =>
                {
                    iWatchableThread.Schedule(() =>
                    {
                        // The token is checked again on the watchable thread because a newer
                        // request may have cancelled this one after the task completed.
                        if (aCancellationToken.IsCancellationRequested == true)
                        {
                            return;
                        }
                        // A null result delivers nothing, so the caller's callback is not invoked
                        // and the previous Snapshot value stays in place.
                        if (aTask.Result != null)
                        {
                            // Items are projected lazily through aFactoryFn, and read errors go to
                            // OnError. The final callback, whenever the caching snapshot invokes
                            // it, schedules one refetch if this attempt allowed retry.
                            aCallback(new CachingWatchableSnapshot<T>(iWatchableThread,
                                                                        aTask.Result,
                                                                        aFactoryFn,
                                                                        OnError,
                                                                        () =>
                                                                        {
                                                                            if (aRetryOnChanged == true)
                                                                            {
                                                                                iWatchableThread.Schedule(() =>
                                                                                {
                                                                                    if (aCancellationToken.IsCancellationRequested == false)
                                                                                    {
                                                                                        DoCreateSnapshot<T>(aSnapshotFn,
                                                                                                    aFactoryFn,
                                                                                                    aCancellationToken,
                                                                                                    aCallback,
                                                                                                    false);
                                                                                    }
                                                                                });
                                                                            }
                                                                        }));
                        }

                    });

                }, aCancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

                // NotOnRanToCompletion covers both faulted and cancelled tasks, and only the
                // faulted case does anything.
                task.ContinueWith((t) =>
                {
                    if (t.IsFaulted == true)
                    {
                        // Timeout exception error.
                        var exception = t.Exception;
                        // A cancelled request reports no error, but the retry below is still
                        // scheduled and checks the token itself when it runs.
                        if (aCancellationToken.IsCancellationRequested == false)
                        {
                            OnError(exception.InnerException);
                        }

                        // The retry runs on the watchable thread, and its cancellation check
                        // happens at run time, so a newer request in between prevents the refetch.
                        iWatchableThread.Schedule(() =>
                        {
                            if (aRetryOnChanged == true)
                            {
                                iWatchableThread.Schedule(() =>
                                {
                                    if (aCancellationToken.IsCancellationRequested == false)
                                    {
                                        DoCreateSnapshot<T>(aSnapshotFn,
                                                    aFactoryFn,
                                                    aCancellationToken,
                                                    aCallback,
                                                    false);
                                    }
                                });
                            }
                        });
                    }
                }, TaskContinuationOptions.NotOnRanToCompletion);
            }
            catch (Exception e)
            {
                // A synchronous failure gets no retry; it is only reported, and only when the
                // request is still current.
                if (aCancellationToken.IsCancellationRequested == false)
                {
                    OnError(e.InnerException);
                }
            }
        }

        /// <summary>
        /// The exception is not inspected: every failure is reported as eTimeout on the watchable
        /// thread, to whatever handler is set when the action runs.
        /// </summary>
        private void OnError(Exception aException)
        {
            iWatchableThread.Schedule(() =>
            {
                if (iErrorAction != null)
                {
                    iErrorAction(MediaEndpointSessionError.eTimeout);
                }
            });
        }

        /// <summary>
        /// Disposes the handler first so that CreateSnapshot work still queued on the watchable
        /// thread finds the session disposed. It then cancels the current request and releases the
        /// favourites binding. Like the requests, it must run on the watchable thread.
        /// </summary>
        public void Dispose()
        {
            iWatchableThread.Assert();

            iDisposeHandler.Dispose();

            if (iCancellationTokenSource != null)
            {
                // Cancelling makes any in-flight continuation see IsCancellationRequested, so no
                // late result or retry reaches the callbacks after disposal.
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource = null;
            }

            if (iFavouritesWatcher != null)
            {
                // Disposing the binding stops the last request's favourites from starting another
                // fetch.
                iFavouritesWatcher.Dispose();
                iFavouritesWatcher = null;
            }
        }
    }
}

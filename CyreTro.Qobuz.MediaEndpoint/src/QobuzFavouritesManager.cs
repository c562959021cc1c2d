/*
 * Keeps four favourites collections (albums, artists, playlists and tracks) and routes each media
 * datum to the right one. Each collection gets the shared QobuzFavouritesFactory, the log, a
 * delegate that fetches the user's favourites, and GetKeyId to key its entries. The fetch
 * delegates check QobuzClient.IsAuthenticated each time they run, not at construction, so a
 * logged-out client yields empty snapshots and a later refresh can fetch real data. Lookups,
 * toggles and favouriting checks all go through GetCollection, and Dispose releases the four
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;
using ohLog;

namespace CyreTro.Qobuz.MediaEndpoint
{
    public class QobuzFavouritesManager : IFavouritesManager, IDisposable
    {
        private readonly IFavouritesCollection iAlbums;
        private readonly IFavouritesCollection iArtists;
        private readonly IFavouritesCollection iPlaylists;
        private readonly IFavouritesCollection iTracks;

        private readonly IBrowseTreeSupport iBrowseTreeSuppport;
        private readonly QobuzUriHelper iUriHelper;

        public QobuzFavouritesManager(IWatchableThread aWatchableThread, QobuzClient aClient, ILog aLog, IBrowseTreeSupport aBrowseTreeSupport, ITagManager aTagManager)
        {
            iBrowseTreeSuppport = aBrowseTreeSupport;
            // The URI helper is shared with the factory, so both classify Qobuz track URIs with
            // the same tag manager.
            iUriHelper = new QobuzUriHelper(aTagManager);

            QobuzFavouritesFactory factory = new QobuzFavouritesFactory(aClient, iBrowseTreeSuppport, iUriHelper);

            iAlbums = new FavouritesCollection<IAlbum>(
                                aWatchableThread,
                                factory,
                                aLog,
                                (snapshot, token) =>
                                    {
                                        if (aClient.IsAuthenticated)
                                        {
                                            return aClient.GetUserFavouriteAlbums(snapshot, token);
                                        }

                                        // When the client is not authenticated, an empty album
                                        // snapshot is produced on a task. The collection still
                                        // receives a result of the expected type, and no call is
                                        // made to the service.
                                        return Task<ISnapshot<IAlbum>>.Factory.StartNew(() =>
                                                    new ListSnapshot<IAlbum>(new List<IAlbum>(), string.Empty));
                                    },
                                   GetKeyId);

            iArtists = new FavouritesCollection<IArtist>(
                                aWatchableThread,
                                factory,
                                aLog,
                                (snapshot, token) =>
                                    {
                                        if (aClient.IsAuthenticated)
                                        {
                                            return aClient.GetUserFavouriteArtists(snapshot, token);
                                        }

                                        return Task<ISnapshot<IArtist>>.Factory.StartNew(() =>
                                            new ListSnapshot<IArtist>(new List<IArtist>(), string.Empty));
                                    },
                                   GetKeyId);
		
            iPlaylists = new FavouritesCollection<IPlaylist>(
                                aWatchableThread,
                                factory,
                                aLog,
                                (snapshot, token) =>
                                    {
                                        // Playlists are never fetched: this delegate ignores
                                        // authentication and always returns an empty snapshot,
                                        // matching CanFavourite's exclusion of playlists.
                                        return Task<ISnapshot<IPlaylist>>.Factory.StartNew(() =>
                                                new ListSnapshot<IPlaylist>(new List<IPlaylist>(), string.Empty));
                                    },
                                               GetKeyId);

		
            iTracks = new FavouritesCollection<ITrack>(
                                aWatchableThread,
                                factory,
                                aLog,
                                (snapshot, token) =>
                                    {
                                        if (aClient.IsAuthenticated)
                                        {
                                            return aClient.GetUserFavouriteTracks(snapshot, token);
                                        }

                                        return Task<ISnapshot<ITrack>>.Factory.StartNew(() =>
                                            new ListSnapshot<ITrack>(new List<ITrack>(), string.Empty));
                                    },
                                   GetKeyId);
        }

        /// <summary>
        /// Browse-tree datums use the browse tree's key. Any other datum must carry a Qobuz track
        /// URI, and its trackId becomes the key. Anything else trips the assertion and returns
        /// null.
        /// </summary>
        private string GetKeyId(IMediaDatum aMediaDatum)
        {
            if (iBrowseTreeSuppport.Supports(aMediaDatum))
            {
                return iBrowseTreeSuppport.GetKeyId(aMediaDatum);
            }
            else if (iUriHelper.IsTrack(aMediaDatum))
            {
                return iUriHelper.GetTrackId(aMediaDatum).ToString();
            }
            else
            {
                Do.Assert(false);
                return null;
            }
        }

        #region IFavouritesManager Members

        public IWatchable<IFavourites> Albums
        {
            get
            {
                return iAlbums.WatchableFavourites;
            }
        }

        public void RefreshAlbums(bool aForce)
        {
            iAlbums.Refresh(aForce);
        }

        public IWatchable<IFavourites> Artists
        {
            get
            {
                return iArtists.WatchableFavourites;
            }
        }

        public void RefreshArtists(bool aForce)
        {
            iArtists.Refresh(aForce);
        }

        public IWatchable<IFavourites> Playlists
        {
            get
            {
                return iPlaylists.WatchableFavourites;
            }
        }

        public void RefreshPlaylists(bool aForce)
        {
            iPlaylists.Refresh(aForce);
        }

        public IWatchable<IFavourites> Tracks
        {
            get
            {
                return iTracks.WatchableFavourites;
            }
        }

        public void RefreshTracks(bool aForce)
        {
            iTracks.Refresh(aForce);
        }

        /// <summary>
        /// Playlists resolve to a collection but are reported as not favouritable, because the
        /// factory's playlist toggle throws NotSupportedException.
        /// </summary>
        public bool CanFavourite(IMediaDatum aMediaDatum)
        {
            var collection = GetCollection(aMediaDatum);

            return collection != null && collection != iPlaylists;
        }

        /// <summary>
        /// An unrecognised datum gets a no-op task rather than null, so callers can always await
        /// the result.
        /// </summary>
        public Task ToggleFavourited(IMediaDatum aMediaDatum, bool aState)
        {
            var collection = GetCollection(aMediaDatum);

            if (collection != null)
            {
                return collection.ToggleFavourited(aMediaDatum, aState);
            }
            
            return Task.Factory.StartNew(() => { });
        }

        /// <summary>
        /// A datum counts as favourited when its collection's indexer returns a non-null entry. A
        /// datum that no collection handles is never contained.
        /// </summary>
        public bool Contains(IMediaDatum aMediaDatum)
        {
            var collection = GetCollection(aMediaDatum);

            if (collection != null)
            {
                return collection[aMediaDatum] != null;            
            }

            return false;
        }

        /// <summary>
        /// Classification mirrors the factory: browse-tree datums are sorted by type, then Qobuz
        /// track URIs count as tracks. A browse-tree datum of any other type returns null without
        /// reaching the URI check, because the else-if branch is skipped once Supports is true.
        /// </summary>
        private IFavouritesCollection GetCollection(IMediaDatum aMediaDatum)
        {
            if (iBrowseTreeSuppport.Supports(aMediaDatum))
            {
                if (iBrowseTreeSuppport.GetDatumType(aMediaDatum) == EDatumType.eAlbum)
                {
                    return iAlbums;
                }
                else if (iBrowseTreeSuppport.GetDatumType(aMediaDatum) == EDatumType.eArtist)
                {
                    return iArtists;
                }
                else if (iBrowseTreeSuppport.GetDatumType(aMediaDatum) == EDatumType.ePlaylist)
                {
                    return iPlaylists;
                }
                else if (iBrowseTreeSuppport.GetDatumType(aMediaDatum) == EDatumType.eTrack)
                {
                    return iTracks;
                }
            }
            else if (iUriHelper.IsTrack(aMediaDatum))
            {
                return iTracks;                
            }

            return null;            
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// All four collections are disposed in turn. The client and browse-tree support passed to
        /// the constructor are left undisposed.
        /// </summary>
        public void Dispose()
        {
            iAlbums.Dispose();
            iArtists.Dispose();
            iPlaylists.Dispose();
            iTracks.Dispose();
        }

        #endregion
    }
}

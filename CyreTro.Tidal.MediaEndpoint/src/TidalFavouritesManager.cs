/*
 * Keeps the logged-in user's Tidal favourites in four FavouritesCollection instances, one each for
 * albums, artists, playlists and tracks. Each collection gets a fetch delegate that calls the
 * matching TidalClient favourites query when the client is authenticated, and otherwise yields an
 * empty snapshot. GetCollection sends an incoming media datum to one of the collections. It checks
 * browse-tree support first and then the audio URI, which covers tracks pushed directly onto the
 * playlist. TidalFavouritesFactory turns a datum or a model object into a Favourite. That
 * Favourite carries a browse-tree key id and a delegate that adds or deletes the item on the
 * client.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Tidal favouritesmanager provides a layout over the top of FavouritesCollection.
    /// Favourites collection takes an arbitrary function as the getFavourites delegate.
    /// This class provides just that for Tidal.  It will override the built in
    /// call to getFavourites for the user if they are not logged in.  If the user is logged in then
    /// it will attempt to convert the MediaDatum to an EDatumType and Parse out the
    /// identity, depending on the datum type, and then delegate calls to the applicable
    /// TidalClient calls to perform the work.
    /// </summary>
    public class TidalFavouritesManager : IFavouritesManager, IDisposable
    {
        /// <summary>
        /// One TidalUriHelper is built here and shared with the factory, so the manager and the
        /// factory recognise URI-based tracks by the same test.
        /// </summary>
        public TidalFavouritesManager(IWatchableThread aWatchableThread, TidalClient aClient, ohLog.ILog aLog, IBrowseTreeSupport aBrowseTreeSupport, ITagManager aTagManager)
        {
            iBrowseTreeSuppport = aBrowseTreeSupport;
            iUriHelper = new TidalUriHelper(aTagManager);
            // A single factory object implements IFavouritesFactory for all four types, so the
            // same instance is handed to every collection.
            var factory = new TidalFavouritesFactory(aClient, iBrowseTreeSuppport, iUriHelper);

            // When the client is not authenticated, no user call is made. The task instead yields
            // an empty ListSnapshot paired with String.Empty, so the collection simply sees no
            // albums.
            Func<ISnapshot<IAlbum>, System.Threading.CancellationToken, Task<ISnapshot<IAlbum>>> albumDelegate = (aSnapshot, token) =>
            {
                if (aClient.IsAuthenticated)
                {
                    return aClient.GetUserFavouriteAlbums(aSnapshot, token);
                }
                // StartNew runs the trivial construction on the default scheduler and returns a
                // task, which matches the type the authenticated branch returns.
                return Task.Factory.StartNew<ISnapshot<IAlbum>>(() =>
                    {
                        return new ListSnapshot<IAlbum>(new List<IAlbum>(), String.Empty);
                    });
            };

            // Same pattern as the album delegate, applied to artists.
            Func<ISnapshot<IArtist>, System.Threading.CancellationToken, Task<ISnapshot<IArtist>>> artistDelegate = (aSnapshot, token) =>
            {
                if (aClient.IsAuthenticated)
                {
                    return aClient.GetUserFavouriteArtists(aSnapshot, token);
                }
                return Task.Factory.StartNew<ISnapshot<IArtist>>(() =>
                {
                    return new ListSnapshot<IArtist>(new List<IArtist>(), String.Empty);
                });
            };

            // Same pattern, applied to playlists.
            Func<ISnapshot<IPlaylist>, System.Threading.CancellationToken, Task<ISnapshot<IPlaylist>>> playlistDelegate = (aSnapshot, token) =>
            {
                if (aClient.IsAuthenticated)
                {
                    return aClient.GetUserFavouritePlaylists(aSnapshot, token);
                }
                return Task.Factory.StartNew<ISnapshot<IPlaylist>>(() =>
                {
                    return new ListSnapshot<IPlaylist>(new List<IPlaylist>(), String.Empty);
                });
            };

            // Same pattern, applied to tracks.
            Func<ISnapshot<ITrack>, System.Threading.CancellationToken, Task<ISnapshot<ITrack>>> trackDelegate = (aSnapshot, token) =>
            {
                if (aClient.IsAuthenticated)
                {
                    return aClient.GetUserFavouriteTracks(aSnapshot, token);
                }
                return Task.Factory.StartNew<ISnapshot<ITrack>>(() =>
                    {
                        return new ListSnapshot<ITrack>(new List<ITrack>(), String.Empty);
                    });
            };

            // Every collection receives the same factory and the same GetKeyId method. For
            // browse-tree data the factory also derives its keys through
            // iBrowseTreeSupport.GetKeyId.
            iAlbums = new FavouritesCollection<IAlbum>(aWatchableThread, factory, aLog, albumDelegate, GetKeyId);
            iArtists = new FavouritesCollection<IArtist>(aWatchableThread, factory, aLog, artistDelegate, GetKeyId);
            iPlaylists = new FavouritesCollection<IPlaylist>(aWatchableThread, factory, aLog, playlistDelegate, GetKeyId);
            iTracks = new FavouritesCollection<ITrack>(aWatchableThread, factory, aLog, trackDelegate, GetKeyId);
        }

        /// <summary>
        /// Builds the key for a datum in the same order GetCollection uses: browse-tree data first,
        /// then audio URIs. For a URI-based track, the parsed trackId is returned as a decimal
        /// string, so a query whose trackId is 123 yields "123".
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
            // The datum is neither a browse-tree item nor a track URI. If the assert does not stop
            // execution, null is returned.
            Do.Assert(false);
            return null;
        }

        #region IFavouritesManager

        public IWatchable<IFavourites> Albums
        {
            get { return iAlbums.WatchableFavourites; }
        }

        /// <summary>
        /// aForce is passed to the album collection unchanged; the collection itself decides what
        /// forcing a refresh means.
        /// </summary>
        public void RefreshAlbums(bool aForce)
        {
            iAlbums.Refresh(aForce);
        }

        public IWatchable<IFavourites> Artists
        {
            get { return iArtists.WatchableFavourites; }
        }

        public void RefreshArtists(bool aForce)
        {
            iArtists.Refresh(aForce);
        }

        public IWatchable<IFavourites> Playlists
        {
            get { return iPlaylists.WatchableFavourites; }
        }

        public void RefreshPlaylists(bool aForce)
        {
            iPlaylists.Refresh(aForce);
        }

        public IWatchable<IFavourites> Tracks
        {
            get { return iTracks.WatchableFavourites; }
        }

        public void RefreshTracks(bool aForce)
        {
            iTracks.Refresh(aForce);
        }

        /// <summary>
        /// True exactly when GetCollection finds a collection for the datum. Any datum
        /// GetCollection would reject is reported as not favouritable.
        /// </summary>
        public bool CanFavourite(IMediaDatum aMediaDatum)
        {
            return GetCollection(aMediaDatum) != null;
        }

        /// <summary>
        /// Unsupported data gets a task that does nothing, so callers can await the result whether
        /// or not the datum can be favourited.
        /// </summary>
        public Task ToggleFavourited(IMediaDatum aMediaDatum, bool aState)
        {
            IFavouritesCollection lCollection = GetCollection(aMediaDatum);
            if (lCollection != null)
            {
                return lCollection.ToggleFavourited(aMediaDatum, aState);
            }
            return Task.Factory.StartNew(() => { });
        }

        /// <summary>
        /// A datum that maps to a collection counts as favourited when that collection's indexer
        /// returns a non-null entry for it.
        /// </summary>
        public bool Contains(IMediaDatum aMediaDatum)
        {
            IFavouritesCollection lCollection = GetCollection(aMediaDatum);
            if (lCollection != null)
            {
                return lCollection[aMediaDatum] != null;
            }
            return false;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The browse-tree check comes first and the URI check sits in an else branch. A
        /// browse-tree datum of any other datum type therefore returns null, even if its audio URI
        /// is a track URI.
        /// </summary>
        IFavouritesCollection GetCollection(IMediaDatum aMediaDatum)
        {
            if (iBrowseTreeSuppport.Supports(aMediaDatum))
            {
                // GetDatumType is called afresh for each comparison, up to four calls per lookup.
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
                // Tracks pushed onto the playlist carry only a track URI, and they are routed to
                // the track collection here.
                return iTracks;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Disposes the four collections in the order album, artist, playlist, track.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)iAlbums).Dispose();
            ((IDisposable)iArtists).Dispose();
            ((IDisposable)iPlaylists).Dispose();
            ((IDisposable)iTracks).Dispose();
        }

        /// <summary>
        /// Also passed into the factory, so both classes share this one instance.
        /// </summary>
        private readonly TidalUriHelper iUriHelper;
        private readonly IFavouritesCollection iAlbums;
        private readonly IFavouritesCollection iArtists;
        private readonly IFavouritesCollection iPlaylists;
        private readonly IFavouritesCollection iTracks;
        private readonly IBrowseTreeSupport iBrowseTreeSuppport;
    }

    /// <summary>
    /// This implements both the IFavouriteFactory for every datum type.  It provides a factory
    /// method to be called by our collections of favourites.
    /// </summary>
    class TidalFavouritesFactory : IFavouritesFactory<IAlbum>, IFavouritesFactory<IArtist>, IFavouritesFactory<IPlaylist>, IFavouritesFactory<ITrack>
    {
        public TidalFavouritesFactory(TidalClient aClient, IBrowseTreeSupport aBrowseTreeSupport, TidalUriHelper aUriHelper)
        {
            iClient = aClient;
            iBrowseTreeSupport = aBrowseTreeSupport;
            iUriHelper = aUriHelper;
        }

        /// <summary>
        /// Artist, album and track keys are parsed with UInt32.Parse; a key of "42" becomes the id
        /// 42, and a non-numeric key makes the parse throw FormatException. Playlist keys are
        /// passed through unparsed as strings.
        /// </summary>
        public IFavourite Create(IMediaDatum aMediaDatum)
        {
            if (iBrowseTreeSupport.Supports(aMediaDatum))
            {
                string lKeyId = iBrowseTreeSupport.GetKeyId(aMediaDatum);

                if (iBrowseTreeSupport.GetDatumType(aMediaDatum) == EDatumType.eArtist)
                {
                    return CreateArtistFavourite(UInt32.Parse(lKeyId));
                }
                else if (iBrowseTreeSupport.GetDatumType(aMediaDatum) == EDatumType.eAlbum)
                {
                    return CreateAlbumFavourite(UInt32.Parse(lKeyId));
                }
                else if (iBrowseTreeSupport.GetDatumType(aMediaDatum) == EDatumType.ePlaylist)
                {
                    // Playlists are identified by a string key, not a number, so no parsing is
                    // done.
                    return CreatePlaylistFavourite(lKeyId);
                }
                else if (iBrowseTreeSupport.GetDatumType(aMediaDatum) == EDatumType.eTrack)
                {
                    return CreateTrackFavourite(UInt32.Parse(lKeyId));
                }
                // A supported datum whose type is none of the four ends here. If the assert does
                // not stop execution, null is returned.
                Do.Assert(false);
                return null;
            }
            else if (iUriHelper.IsTrack(aMediaDatum))
            {
                // URI-based tracks take their id from the URI query, not from a browse-tree key.
                return CreateTrackFavourite(iUriHelper.GetTrackId(aMediaDatum));
            }
            Do.Assert(false);
            return null;
        }

        /// <summary>
        /// The typed overloads skip key parsing and read the id straight from the model. Playlists
        /// use Uuid, the other types use Id.
        /// </summary>
        public IFavourite Create(IArtist aArtist)
        {
            return CreateArtistFavourite(aArtist.Id);
        }

        public IFavourite Create(IAlbum aAlbum)
        {
            return CreateAlbumFavourite(aAlbum.Id);
        }

        public IFavourite Create(IPlaylist aPlaylist)
        {
            return CreatePlaylistFavourite(aPlaylist.Uuid);
        }

        public IFavourite Create(ITrack aTrack)
        {
            return CreateTrackFavourite(aTrack.Id);
        }

        /// <summary>
        /// A browse-tree artist datum is created only to read its key id, so the Favourite is keyed
        /// the same way as browse-tree data. The closure captures aArtistId: a true state calls
        /// AddUserFavouriteArtist and a false state calls DeleteUserFavouriteArtist.
        /// </summary>
        private IFavourite CreateArtistFavourite(uint aArtistId)
        {
            var lMediaDatum = iBrowseTreeSupport.CreateArtist(null, aArtistId.ToString());
            return new Favourite(iBrowseTreeSupport.GetKeyId(lMediaDatum), (aState, aCancelToken) =>
            {
                if (aState)
                {
                    return iClient.AddUserFavouriteArtist(aArtistId, aCancelToken);
                }
                return iClient.DeleteUserFavouriteArtist(aArtistId, aCancelToken);
            });
        }

        /// <summary>
        /// Same pattern as the artist favourite, using the album id and the album add and delete
        /// calls.
        /// </summary>
        private IFavourite CreateAlbumFavourite(uint aAlbumId)
        {
            var lMediaDatum = iBrowseTreeSupport.CreateAlbum(null, aAlbumId.ToString());
            return new Favourite(iBrowseTreeSupport.GetKeyId(lMediaDatum), (aState, aCancelToken) =>
            {
                if (aState)
                {
                    return iClient.AddUserFavouriteAlbum(aAlbumId, aCancelToken);
                }
                return iClient.DeleteUserFavouriteAlbum(aAlbumId, aCancelToken);
            });
        }

        /// <summary>
        /// Same pattern, with the playlist UUID string used both as the key input and as the
        /// argument to the client calls.
        /// </summary>
        private IFavourite CreatePlaylistFavourite(string aPlaylistUuid)
        {
            var lMediaDatum = iBrowseTreeSupport.CreatePlaylist(null, aPlaylistUuid);
            return new Favourite(iBrowseTreeSupport.GetKeyId(lMediaDatum), (aState, aCancelToken) =>
            {
                if (aState)
                {
                    return iClient.AddUserFavouritePlaylist(aPlaylistUuid, aCancelToken);
                }
                return iClient.DeleteUserFavouritePlaylist(aPlaylistUuid, aCancelToken);
            });
        }

        /// <summary>
        /// Same pattern, using the track id and the track add and delete calls. Both browse-tree
        /// tracks and URI-based tracks reach this method.
        /// </summary>
        private IFavourite CreateTrackFavourite(uint aTrackId)
        {
            var lMediaDatum = iBrowseTreeSupport.CreateTrack(null, aTrackId.ToString());
            return new Favourite(iBrowseTreeSupport.GetKeyId(lMediaDatum), (aState, aCancelToken) =>
            {
                if (aState)
                {
                    return iClient.AddUserFavouriteTrack(aTrackId, aCancelToken);
                }
                return iClient.DeleteUserFavouriteTrack(aTrackId, aCancelToken);
            });
        }

        private readonly TidalClient iClient;
        private readonly IBrowseTreeSupport iBrowseTreeSupport;
        private readonly TidalUriHelper iUriHelper;
    }
}

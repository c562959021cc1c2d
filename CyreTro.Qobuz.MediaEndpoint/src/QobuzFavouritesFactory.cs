/*
 * Builds IFavourite objects that pair a key id with an asynchronous toggle, which adds the item to
 * or removes it from the user's Qobuz favourites through QobuzClient. Typed albums, artists and
 * tracks are converted by their Id. A generic media datum is classified first by the browse-tree
 * support and, failing that, by its Qobuz track URI. Each key id comes from creating a browse-tree
 * datum for the id and asking for its key, so keys use the same GetKeyId as browse-tree data.
 */
using System;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Qobuz.MediaEndpoint
{
    internal class QobuzFavouritesFactory : IFavouritesFactory<IAlbum>,
                                          IFavouritesFactory<IArtist>,
                                          IFavouritesFactory<IPlaylist>,
                                          IFavouritesFactory<ITrack>
    {
        private readonly QobuzClient iClient;
        private readonly IBrowseTreeSupport iBrowseTreeSupport;
        private readonly QobuzUriHelper iUriHelper;

        public QobuzFavouritesFactory(QobuzClient aClient, IBrowseTreeSupport aBrowseTreeSupport, QobuzUriHelper aUriHelper)
        {
            iClient = aClient;
            iBrowseTreeSupport = aBrowseTreeSupport;
            iUriHelper = aUriHelper;
        }

        public IFavourite Create(IAlbum aAlbum)
        {
            return CreateAlbumFavourite(aAlbum.Id);
        }

        public IFavourite Create(IArtist aArtist)
        {
            return CreateArtistFavourite(aArtist.Id);
        }

        /// <summary>
        /// Typed playlists cannot be favourited here; every call throws NotSupportedException.
        /// </summary>
        public IFavourite Create(IPlaylist aPlaylist)
        {
            throw new NotSupportedException();
        }

        public IFavourite Create(ITrack aTrack)
        {
            return CreateTrackFavourite(aTrack.Id);
        }

        /// <summary>
        /// Datums the browse tree recognises are dispatched on their datum type. Other datums are
        /// accepted only when they carry a Qobuz track URI. An unrecognised type or datum trips the
        /// assertion and returns null.
        /// </summary>
        public IFavourite Create(IMediaDatum aMediaDatum)
        {
            if (iBrowseTreeSupport.Supports(aMediaDatum))
            {
                string id = iBrowseTreeSupport.GetKeyId(aMediaDatum);
                if (iBrowseTreeSupport.GetDatumType(aMediaDatum) == EDatumType.eArtist)
                {
                    return CreateArtistFavourite(id);
                }
                else if (iBrowseTreeSupport.GetDatumType(aMediaDatum) == EDatumType.eAlbum)
                {
                    return CreateAlbumFavourite(id);
                }
                else if (iBrowseTreeSupport.GetDatumType(aMediaDatum) == EDatumType.ePlaylist)
                {
                    return CreatePlaylistFavourite(id);
                }
                else if (iBrowseTreeSupport.GetDatumType(aMediaDatum) == EDatumType.eTrack)
                {
                    return CreateTrackFavourite(id);
                }
                else
                {
                    Do.Assert(false);
                    return null;
                }
            }
            else if (iUriHelper.IsTrack(aMediaDatum))
            {
                string trackId = iUriHelper.GetTrackId(aMediaDatum);

                return CreateTrackFavourite(trackId);
            }

            Do.Assert(false);
            return null;
        }        

        private IFavourite CreateArtistFavourite(string aArtistId)
        {
            MediaDatum datum = iBrowseTreeSupport.CreateArtist(null, aArtistId);

            // The toggle receives the requested state: true adds the artist to the user's
            // favourites and false deletes it. Both calls use the captured artist id, not the key
            // id.
            return new Favourite(iBrowseTreeSupport.GetKeyId(datum),
                (aState, aCancelToken) =>
                {
                    if (aState)
                    {
                        return iClient.AddUserFavouriteArtist(aArtistId, aCancelToken);
                    }

                    return iClient.DeleteUserFavouriteArtist(aArtistId, aCancelToken);
                });
        }

        private IFavourite CreateAlbumFavourite(string aAlbumId)
        {
            MediaDatum datum = iBrowseTreeSupport.CreateAlbum(null, aAlbumId);

            return new Favourite(iBrowseTreeSupport.GetKeyId(datum),
                (aState, aCancelToken) =>
                {
                    if (aState)
                    {
                        return iClient.AddUserFavouriteAlbum(aAlbumId, aCancelToken);
                    }

                    return iClient.DeleteUserFavouriteAlbum(aAlbumId, aCancelToken);
                });
        }

        private IFavourite CreatePlaylistFavourite(string aPlaylistId)
        {
            MediaDatum datum = iBrowseTreeSupport.CreatePlaylist(null, aPlaylistId);

            // A playlist favourite still gets a key id, so it can be matched, but invoking its
            // toggle with either state throws NotSupportedException.
            return new Favourite(iBrowseTreeSupport.GetKeyId(datum),
                (aState, aCancelToken) =>
                {
                    throw new NotSupportedException();
                });      
        }

        private IFavourite CreateTrackFavourite(string aTrackId)
        {
            // Tracks reached through a URI and tracks from the browse tree both come through here,
            // so both routes key the track through the same browse-tree track datum.
            MediaDatum datum = iBrowseTreeSupport.CreateTrack(null, aTrackId);

            return new Favourite(iBrowseTreeSupport.GetKeyId(datum), 
                (aState, aCancelToken) =>
                {
                    if (aState)
                    {
                        return iClient.AddUserFavouriteTrack(aTrackId, aCancelToken);
                    }

                    return iClient.DeleteUserFavouriteTrack(aTrackId, aCancelToken);
                });
        }
    }
}

/*
 * Exposes a Qobuz REST API as asynchronous methods that build RestSharp requests and send them
 * through a shared QobuzSession. Listing methods go through GetSnapshot, which first sends the
 * request with limit and offset of zero to learn the total count and ETag. The snapshot it returns
 * holds a reader delegate that rebuilds the same request with a real limit and offset through Read
 * whenever a range is asked for. Read reports a changed ETag, deserializes each item against this
 * client and hands a fragment to a callback. Every request is linked to one client-wide
 * cancellation source that Dispose cancels, and user-specific listings throw
 * UnauthenticatedSessionException before sending when the session is not authenticated.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz
{
    /// <summary>
    /// The Qobuz client.
    /// </summary>
    /// <remarks>
    /// Wraps a Qobuz API, providing a set of endpoint functions.
    /// </remarks>
    public class QobuzClient : IDisposable
    {
        /// <summary>
        /// Every request in this class is executed through this session, and its authentication
        /// state gates the user-specific listing methods.
        /// </summary>
        private readonly QobuzSession iQobuzSession;
        /// <summary>
        /// Owned by the client; its token is linked into every request's cancellation, so
        /// cancelling it in Dispose aborts all work started through this client.
        /// </summary>
        private readonly CancellationTokenSource iCancellationTokenSource;


        /// <summary>
        /// The session is stored without a null check, so a null session only fails when a request
        /// is first sent or IsAuthenticated is read.
        /// </summary>
        public QobuzClient(QobuzSession aQobuzSession)
        {
            iQobuzSession = aQobuzSession;
            iCancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// The client-wide token, which becomes cancelled once Dispose has run.
        /// </summary>
        internal CancellationToken CancellationToken
        {
            get
            {
                return iCancellationTokenSource.Token;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is authenticated.
        /// </summary>
        /// <value><c>true</c> if authenticated; otherwise, <c>false</c>.</value>
        public bool IsAuthenticated
        {
            get
            {
                // Read from the session on every call, so it reflects the session's current state
                // rather than a cached value.
                return iQobuzSession.IsAuthenticated;
            }
        }

        /// <summary>
        /// Codec marker for Qobuz provider.
        /// </summary>
        /// <remarks>
        /// Codec value which should be pre-pended to asset value, in order to delimit asset and codec by a period '.'.
        /// </remarks>
        public const string kQobuzCodec = "qobuz.com";

        /// <summary>
        /// Gets the featured albums.
        /// </summary>
        /// <returns>The featured albums.</returns>
        /// <param name="aSlug">The slug.</param>
        /// <param name="aCancellationToken">The cancellation token.</param>
        public Task<ISnapshot<IAlbum>> GetFeaturedAlbums(string aSlug, CancellationToken aCancellationToken)
        {
            // The factory lambda runs once for the count request and again for every page read, so
            // each call gets a fresh request carrying type set to the slug; GetSnapshot adds the
            // paging parameters.
            return GetSnapshot<Album, IAlbum>(() =>
                                           {
                                               var request = new RestRequest("album/getFeatured", Method.GET);
                                               request.AddParameter("type", aSlug, ParameterType.QueryString);
                                               return request;
                                           },
                                           aSearchResult => aSearchResult.Albums,
                                           aCancellationToken);
        }

        /// <summary>
        /// Gets the featured playlists.
        /// </summary>
        /// <returns>The featured playlists.</returns>
        /// <param name="aSlug">The slug.</param>
        /// <param name="aCancellationToken">The cancellation token.</param>
        public Task<ISnapshot<IPlaylist>> GetFeaturedPlaylists(string aSlug, CancellationToken aCancellationToken)
        {
            // Same pattern as the featured albums, but the accessor takes the Playlists section of
            // the response.
            return GetSnapshot<Playlist, IPlaylist>(() =>
                                                    {
                                                        var request = new RestRequest("playlist/getFeatured", Method.GET);
                                                        request.AddParameter("type", aSlug, ParameterType.QueryString);
                                                        return request;
                                                    },
                                                    aSearchResult => aSearchResult.Playlists,
                                                    aCancellationToken);
        }

        /// <summary>
        /// Unlike the listing methods, this reads the album itself as the response body rather than
        /// a SearchResult section, and returns one item rather than a snapshot.
        /// </summary>
        public Task<IAlbum> GetAlbum(string aAlbumId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("album/get", Method.GET);
            request.AddParameter("album_id", aAlbumId, ParameterType.QueryString);

            // With NotOnCanceled, a cancelled request leaves the continuation unrun and the
            // returned task cancelled; a faulted request makes aTask.Result throw, so the returned
            // task faults.
            return ExecuteRequest<Album>(request, aCancellationToken)
                .ContinueWith(aTask => 
                              {
                                  // The album is deserialized with this client and the response
                                  // ETag before being handed out as IAlbum.
                                  Album album = aTask.Result.Data;
                                  album.Deserialize(this, GetETag(aTask.Result));
                                  return (IAlbum)album;
                              }, aCancellationToken,
                        TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Gets the albums for an artist.
        /// </summary>
        /// <returns>The artist albums.</returns>
        /// <param name="aArtistId">The artist identifier.</param>
        /// <param name="aCancellationToken">The cancellation token.</param>
        public Task<ISnapshot<IAlbum>> GetArtistAlbums(uint aArtistId, CancellationToken aCancellationToken)
        {
            // The artist request with extra set to albums is read as a SearchResult, and only its
            // Albums section is used for the count and for each page.
            return GetSnapshot<Album, IAlbum>(() =>
                                            {
                                                var request = new RestRequest("artist/get", Method.GET);
                                                request.AddParameter("artist_id", aArtistId, ParameterType.QueryString);
                                                request.AddParameter("extra", "albums", ParameterType.QueryString);
                                                return request;
                                            },
                                            aSearchResult => aSearchResult.Albums,
                                            aCancellationToken);
        }

        /// <summary>
        /// Uses the same album/get endpoint as GetAlbum, but reads the response as a SearchResult
        /// and pages through its Tracks section.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetAlbumTracks(string aAlbumId, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Track, ITrack>(() =>
                                              {
                                                  var request = new RestRequest("album/get", Method.GET);
                                                  request.AddParameter("album_id", aAlbumId, ParameterType.QueryString);
                                                  return request;
                                              },
                                              aSearchResult => aSearchResult.Tracks,
                                              aCancellationToken);
        }

        /// <summary>
        /// Asks for the playlist with extra set to tracks and pages through the Tracks section of
        /// the response.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetPlaylistTracks(string aPlaylistId, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Track, ITrack>(() =>
                                              {
                                                    var request = new RestRequest("playlist/get", Method.GET);
                                                    request.AddParameter("playlist_id", aPlaylistId, ParameterType.QueryString);
                                                    request.AddParameter("extra", "tracks", ParameterType.QueryString);
                                                    return request;
                                              },
                                              aSearchResult => aSearchResult.Tracks,
                                              aCancellationToken);
        }

        /// <summary>
        /// Searches albums.
        /// </summary>
        /// <returns>Snapshot of matching albums.</returns>
        /// <param name="aQuery">Query.</param>
        /// <param name="aCancellationToken">The cancellation token.</param>
        public Task<ISnapshot<IAlbum>> SearchAlbums(string aQuery, CancellationToken aCancellationToken)
        {
            // These parameters use RestSharp's default parameter type, which for a GET request
            // puts them in the query string; the type value selects which section the search
            // fills.
            return GetSnapshot<Album, IAlbum>(() =>
                                            {
                                                var request = new RestRequest("catalog/search", Method.GET);
                                                request.AddParameter("query", aQuery);
                                                request.AddParameter("type", "albums");
                                                return request;
                                            },
                                            aSearchResult => aSearchResult.Albums,
                                            aCancellationToken);
        }

        /// <summary>
        /// Same catalog search as SearchAlbums with type set to artists, read from the Artists
        /// section.
        /// </summary>
        public Task<ISnapshot<IArtist>> SearchArtists(string aQuery, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Artist, IArtist>(() =>
                                              {
                                                  var request = new RestRequest("catalog/search", Method.GET);
                                                  request.AddParameter("query", aQuery);
                                                  request.AddParameter("type", "artists");
                                                  return request;
                                              },
                                              aSearchResult => aSearchResult.Artists,
                                              aCancellationToken);
        }

        /// <summary>
        /// Same catalog search with type set to tracks, read from the Tracks section.
        /// </summary>
        public Task<ISnapshot<ITrack>> SearchTracks(string aQuery, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Track, ITrack>(() =>
                                              {
                                                  var request = new RestRequest("catalog/search", Method.GET);
                                                  request.AddParameter("query", aQuery);
                                                  request.AddParameter("type", "tracks");
                                                  return request;
                                              },
                                              aSearchResult => aSearchResult.Tracks,
                                              aCancellationToken);
        }

        /// <summary>
        /// Same catalog search with type set to playlists, read from the Playlists section.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> SearchPlaylists(string aQuery, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Playlist, IPlaylist>(() =>
                                                   {
                                                       var request = new RestRequest("catalog/search", Method.GET);
                                                       request.AddParameter("query", aQuery);
                                                       request.AddParameter("type", "playlists");
                                                       return request;
                                                   },
                                                   aSearchResult => aSearchResult.Playlists,
                                                   aCancellationToken);
        }

        /// <summary>
        /// Gets the user favourite albums from the Qobuz client.
        /// </summary>
        /// <remarks>
        /// Retrieves the favourite albums for the logged-in Qobuz user.
        /// </remarks>
        /// <returns>An ISnapshot containing list of IAlbum objects for albums belonging to user's favourites.</returns>
        public Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(ISnapshot<IAlbum> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            // The check runs synchronously before any task exists, so the exception reaches the
            // caller directly instead of faulting the returned task.
            if (!iQobuzSession.IsAuthenticated)
                throw new UnauthenticatedSessionException();

            // The favourites endpoint with type set to albums; the snapshot pages through the
            // Albums section.
            return GetSnapshot<Album, IAlbum>(() =>
                                            {
                                                var request = new RestRequest("favorite/getUserFavorites", Method.GET);
                                                request.AddParameter("type", "albums", ParameterType.QueryString);
                                                return request;
                                            },
                                            aSearchResult => aSearchResult.Albums,
                                            aCancellationToken);
        }

        /// <summary>
        /// Same authentication check and favourites endpoint, with type set to tracks and the
        /// Tracks section read.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetUserFavouriteTracks(ISnapshot<ITrack> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            if (!iQobuzSession.IsAuthenticated)
                throw new UnauthenticatedSessionException();

            return GetSnapshot<Track, ITrack>(() =>
            {
                var request = new RestRequest("favorite/getUserFavorites", Method.GET);
                request.AddParameter("type", "tracks", ParameterType.QueryString);
                return request;
            },
                                            aSearchResult => aSearchResult.Tracks,
                                            aCancellationToken);
        }

        /// <summary>
        /// Playlists come from a separate endpoint that takes no type parameter; only the paging
        /// parameters are added.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> GetUserPlaylists(ISnapshot<IPlaylist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            if (!iQobuzSession.IsAuthenticated)
                throw new UnauthenticatedSessionException();

            return GetSnapshot<Playlist, IPlaylist>(() =>
            {
                var request = new RestRequest("playlist/getUserPlaylists", Method.GET);
                return request;
            },
                                            aSearchResult => aSearchResult.Playlists,
                                            aCancellationToken);
        }

        /// <summary>
        /// Favourites endpoint with type set to artists, paging through the Artists section.
        /// </summary>
        public Task<ISnapshot<IArtist>> GetUserFavouriteArtists(ISnapshot<IArtist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            if (!iQobuzSession.IsAuthenticated)
                throw new UnauthenticatedSessionException();

            return GetSnapshot<Artist, IArtist>(() =>
            {
                var request = new RestRequest("favorite/getUserFavorites", Method.GET);
                request.AddParameter("type", "artists", ParameterType.QueryString);
                return request;
            },
                                              aSearchResult => aSearchResult.Artists,
                                              aCancellationToken);
        }

        /// <summary>
        /// Adds an album to the favourite albums for the logged-in Qobuz user.
        /// </summary>
        /// <returns>A task.</returns>
        /// <param name="aAlbumId">Album identifier, as per Qobuz.</param>
        public Task AddUserFavouriteAlbum(string aAlbumId, CancellationToken aCancellationToken)
        {
            // A POST to the create endpoint with the album identifier passed in the query string
            // as album_ids.
            var request = new RestRequest("favorite/create", Method.POST);
            request.AddParameter("album_ids", aAlbumId, ParameterType.QueryString);

            var task = ExecuteRequest(request, aCancellationToken);

            // Applied to the task before it is returned; the caller gets back the same task and
            // can still await it to see its outcome.
            CyreTro.MediaEndpoint.Support.TaskExtensions.SuppressFinalizerExceptions(task);

            return task;
        }

        /// <summary>
        /// Deletes an album from the logged-in Qobuz user's favourites.
        /// </summary>
        /// <returns>A task.</returns>
        /// <param name="aAlbumId">Album identifier, as per Qobuz.</param>
        public Task DeleteUserFavouriteAlbum(string aAlbumId, CancellationToken aCancellationToken)
        {
            // A DELETE to the delete endpoint with the same album_ids query parameter that the add
            // method uses.
            var request = new RestRequest("favorite/delete", Method.DELETE);
            request.AddParameter("album_ids", aAlbumId, ParameterType.QueryString);

            var task = ExecuteRequest(request, aCancellationToken);

            CyreTro.MediaEndpoint.Support.TaskExtensions.SuppressFinalizerExceptions(task);

            return task;
        }

        /// <summary>
        /// Same pattern as the album add, with the identifier sent as artist_ids.
        /// </summary>
        public Task AddUserFavouriteArtist(string aArtistId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("favorite/create", Method.POST);
            request.AddParameter("artist_ids", aArtistId, ParameterType.QueryString);

            var task = ExecuteRequest(request, aCancellationToken);

            CyreTro.MediaEndpoint.Support.TaskExtensions.SuppressFinalizerExceptions(task);

            return task;
        }

        /// <summary>
        /// Same pattern as the album delete, with the identifier sent as artist_ids.
        /// </summary>
        public Task DeleteUserFavouriteArtist(string aArtistId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("favorite/delete", Method.DELETE);
            request.AddParameter("artist_ids", aArtistId, ParameterType.QueryString);

            var task = ExecuteRequest(request, aCancellationToken);

            CyreTro.MediaEndpoint.Support.TaskExtensions.SuppressFinalizerExceptions(task);

            return task;
        }

        /// <summary>
        /// Same pattern as the album add, with the identifier sent as track_ids.
        /// </summary>
        public Task AddUserFavouriteTrack(string aTrackId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("favorite/create", Method.POST);
            request.AddParameter("track_ids", aTrackId, ParameterType.QueryString);

            var task = ExecuteRequest(request, aCancellationToken);

            CyreTro.MediaEndpoint.Support.TaskExtensions.SuppressFinalizerExceptions(task);

            return task;
        }

        /// <summary>
        /// Same pattern as the album delete, with the identifier sent as track_ids.
        /// </summary>
        public Task DeleteUserFavouriteTrack(string aTrackId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("favorite/delete", Method.DELETE);
            request.AddParameter("track_ids", aTrackId, ParameterType.QueryString);

            var task = ExecuteRequest(request, aCancellationToken);

            CyreTro.MediaEndpoint.Support.TaskExtensions.SuppressFinalizerExceptions(task);

            return task;
        }

        /// <summary>
        /// Shares the purchases endpoint with GetPurchasedTracks; only the accessor differs, taking
        /// the Albums section here.
        /// </summary>
        public Task<ISnapshot<IAlbum>> GetPurchasedAlbums(ISnapshot<IAlbum> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            if (!iQobuzSession.IsAuthenticated)
                throw new UnauthenticatedSessionException();

            return GetSnapshot<Album, IAlbum>(() =>
            {
                var request = new RestRequest("purchase/getUserPurchases", Method.GET);
                return request;
            },
                                            aSearchResult => aSearchResult.Albums,
                                            aCancellationToken);
        }

        /// <summary>
        /// Same purchases request as GetPurchasedAlbums, paging through the Tracks section instead.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetPurchasedTracks(ISnapshot<ITrack> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            if (!iQobuzSession.IsAuthenticated)
                throw new UnauthenticatedSessionException();

            return GetSnapshot<Track, ITrack>(() =>
            {
                var request = new RestRequest("purchase/getUserPurchases", Method.GET);
                return request;
            },
                                            aSearchResult => aSearchResult.Tracks,
                                            aCancellationToken);
        }

        /// <summary>
        /// Overload for the usual case where the source type already implements the destination
        /// interface, so the cast function is a plain reference conversion.
        /// </summary>
        private Task<ISnapshot<TDest>> GetSnapshot<TSource, TDest>(Func<IRestRequest> aRequestFn, 
                                                                   Func<SearchResult, DeserializableFragment<TSource>> aPropertyAccessor,
                                                                   CancellationToken aCancellationToken)
            where TSource : IDeserializable<QobuzClient>, TDest
        {
            return GetSnapshot<TSource, TDest>(aRequestFn, aSrc => (TDest)aSrc, aPropertyAccessor, aCancellationToken);
        }

        /// <summary>
        /// Builds a snapshot whose total and ETag come from one up-front request, and whose reader
        /// delegate closes over the request factory, cast and accessor so later range reads can
        /// rebuild the same query.
        /// </summary>
        private Task<ISnapshot<TDest>> GetSnapshot<TSource, TDest>(Func<IRestRequest> aRequestFn, 
                                                                    Func<TSource, TDest> aCastFn, 
                                                                    Func<SearchResult, DeserializableFragment<TSource>> aPropertyAccessor,
                                                                    CancellationToken aCancellationToken)
            where TSource : IDeserializable<QobuzClient>
        {

            // The factory is called here for the count request and kept in the closure below,
            // because each later read needs a new request of its own.
            var request = aRequestFn();
            // Asking for zero items at offset zero means only the Total and the ETag of this
            // response are used; the parameters are added after the factory runs, so every caller
            // shares the same paging scheme.
            request.AddParameter("limit", 0U);
            request.AddParameter("offset", 0U);

            return ExecuteRequest<SearchResult>(request, aCancellationToken)
                .ContinueWith(aTask =>
                              {
                                  // NotOnCanceled still lets a faulted request run this
                                  // continuation, so the exception is rethrown here and the
                                  // returned task faults.
                                  if (aTask.IsFaulted)
                                  {
                                      throw aTask.Exception;
                                  }

                                  // Only the section picked by the accessor matters: its Total
                                  // becomes the snapshot size, and its items are ignored because
                                  // none were asked for.
                                  SearchResult searchResult = aTask.Result.Data;
                                  // This ETag is captured for every later read, which compares
                                  // each page's ETag against it.
                                  string etag = GetETag(aTask.Result);

                                  // Each range request from the snapshot calls Read with the
                                  // caller's index, count and token; for example, reading index
                                  // 100 with count 50 sends limit 50 and offset 100.
                                  return (ISnapshot<TDest>)new Snapshot<TSource, TDest>(aPropertyAccessor(searchResult).Total,
                                                                                  etag, 
                                                                                  (aIndex, aCount, aClientCancellationToken, aCallback, aErrorCallback, aModifiedCallback) =>
                                                                                   Read(aRequestFn,
                                                                                        aIndex, 
                                                                                        aCount, 
                                                                                        etag, 
                                                                                        aClientCancellationToken, 
                                                                                        aCallback, 
                                                                                        aErrorCallback, 
                                                                                        aModifiedCallback,
                                                                                        aCastFn,
                                                                                        aPropertyAccessor));
                              }, aCancellationToken,
                        TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Linking means the request is cancelled when either the caller's token or the client-wide
        /// token from Dispose is cancelled; the new() constraint matches response types such as
        /// SearchResult and Album.
        /// </summary>
        private Task<IRestResponse<T>> ExecuteRequest<T>(IRestRequest request, CancellationToken aCancellationToken) where T: new()
        {
            var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationTokenSource.Token, aCancellationToken);

            return iQobuzSession.Execute<T>(request, cancellationTokenSource.Token);
        }

        /// <summary>
        /// Overload for requests whose response body is not deserialized, used by the favourite add
        /// and delete methods.
        /// </summary>
        private Task<IRestResponse> ExecuteRequest(IRestRequest request, CancellationToken aCancellationToken)
        {
            var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationTokenSource.Token, aCancellationToken);

            return iQobuzSession.Execute(request, cancellationTokenSource.Token);
        }

        /// <summary>
        /// Returns nothing: the page, any error and any change notice are all delivered through the
        /// callbacks passed in by the snapshot.
        /// </summary>
        private void Read<TSource, TDest>(Func<IRestRequest> aRequestFn, 
                                          uint aIndex, 
                                          uint aCount, 
                                          string aETag,
                                          CancellationToken aCancellationToken,
                                          Action<IFragment<TDest>> aCallback, 
                                          Action<Exception> aErrorCallback, 
                                          Action aModifiedCallback,
                                          Func<TSource, TDest> aCastFn,
                                          Func<SearchResult, DeserializableFragment<TSource>> aPropertyAccessor) where TSource : IDeserializable<QobuzClient>
        {
            // A new request is built on each read so the limit and offset below are added to a
            // request that carries no earlier paging values.
            var request = aRequestFn();
            // The count becomes the limit and the index the offset; for example, index 40 with
            // count 20 asks for items 40 to 59.
            request.AddParameter("limit", aCount);
            request.AddParameter("offset", aIndex);

            // The continuation task is not returned; with NotOnCanceled, a cancelled request calls
            // neither the success nor the error callback.
            ExecuteRequest<SearchResult>(request, aCancellationToken)
                .ContinueWith(aTask =>
                              {
                                  try
                                  {
                                      // If the request faulted, reading Result throws an
                                      // AggregateException, which the first catch below handles.
                                      string eTag = GetETag(aTask.Result);

                                        // The snapshot counts as modified only when both ETags are
                                        // present and differ, so a missing ETag on either side is
                                        // treated as unchanged; the fragment is still delivered
                                        // after the notice.
                                        if (!String.IsNullOrEmpty(eTag) && 
                                            !String.IsNullOrEmpty(aETag) && 
                                            eTag != aETag)
                                        {
                                            aModifiedCallback();
                                        }

                                        // The accessor picks the same section that supplied the
                                        // snapshot's total.
                                        DeserializableFragment<TSource> result = aPropertyAccessor(aTask.Result.Data);

                                        // Each item is deserialized with this client and this
                                        // page's ETag, not the snapshot's original ETag.
                                        foreach (TSource item in result.Items)
                                        {
                                            item.Deserialize(this, eTag);
                                        }
                                        
                                        // The fragment is positioned at the requested index, and
                                        // the Select is lazy, so the cast runs as the fragment's
                                        // items are enumerated.
                                        Fragment<TDest> fragment = new Fragment<TDest>(aIndex, 
                                                                                       result.Items.Select(i => aCastFn(i)));

                                      // Called inside the try, so an exception thrown by the
                                      // callback itself goes to the error callback as well.
                                      aCallback(fragment);
                                  }
                                  catch (AggregateException ex)
                                  {
                                      // Marks every inner exception as handled so none is
                                      // rethrown, then reports the first inner exception of the
                                      // request task.
                                      ex.Handle(e => true);

                                      aErrorCallback(aTask.Exception.InnerException);
                                  }
                                  catch (Exception ex)
                                  {
                                      // Any other exception, such as one from deserialization, the
                                      // accessor or the callback, is passed on unchanged.
                                      aErrorCallback(ex);
                                  }

                              }, aCancellationToken,
                        TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Matches a header named exactly ETag, returning null when there is none; SingleOrDefault
        /// throws if the response carries more than one.
        /// </summary>
        private string GetETag(IRestResponse aResponse)
        {
            return aResponse.Headers.Where(h => h.Name == "ETag").Select(h => (string)h.Value).SingleOrDefault();
        }

        #region IDisposable implementation

        /// <summary>
        /// Cancels the client-wide source, so every in-flight request is cancelled and any request
        /// started afterwards is linked to an already-cancelled token.
        /// </summary>
        public void Dispose()
        {
            iCancellationTokenSource.Cancel();
        }

        #endregion
    }

    /// <summary>
    /// Unauthenticated session exception.
    /// </summary>
    /// <remarks>
    /// Thrown in circumstances where the client requires an authenticated session. An example of this would be requests
    /// for user favourites, playlists, etc.
    /// </remarks>
    public class UnauthenticatedSessionException : Exception
    {
        /// <summary>
        /// Carries no message or data; callers recognise the case by the exception type alone.
        /// </summary>
        public UnauthenticatedSessionException() : base()
        {
        }
    }

    /// <summary>
    /// Search result.
    /// </summary>
    /// <remarks>
    /// Internal convenience class that represents an album collection. There are several requests that will
    /// return a single album collection.
    /// </remarks>
    class SearchResult
    {
        /// <summary>
        /// The public parameterless constructor satisfies the new() constraint when responses are
        /// read as SearchResult.
        /// </summary>
        public SearchResult() {}

        /// <summary>
        /// Each response fills only the sections it contains, and the accessor passed to
        /// GetSnapshot decides which one is read.
        /// </summary>
        public DeserializableFragment<Album> Albums { get; set; }

        public DeserializableFragment<Artist> Artists { get; set; }

        public DeserializableFragment<Track> Tracks { get; set; }

        public DeserializableFragment<Playlist> Playlists { get; set; }
    }
}

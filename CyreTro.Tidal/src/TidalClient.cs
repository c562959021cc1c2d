/*
 * Wraps a remote REST catalogue and user-library service behind task-returning methods, building
 * RestSharp requests and passing them to the injected session for execution. Single items are
 * fetched directly and bound back to this client through Deserialize with the response's ETag.
 * Collections go through GetSnapshot, which first asks for zero items to learn the total and the
 * ETag, then lets the returned snapshot fetch ranges on demand via Read. Every request runs under
 * a token linked to both the caller's token and a client-wide source that Dispose cancels. Methods
 * that check IsAuthenticated throw UnauthenticatedSessionException before sending anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using RestSharp;

namespace CyreTro.Tidal
{
    /// <summary>
    /// Holds one session and one options object for its whole lifetime and adds no locking of its
    /// own. The only mutable state it owns is the cancellation source. Dispose only cancels that
    /// source, so the session passed in stays with its owner.
    /// </summary>
    public class TidalClient : IDisposable
    {
        /// <summary>
        /// Executes every request and answers IsAuthenticated and UserId. All network traffic in
        /// this class goes through its two Execute overloads via the private ExecuteRequest
        /// wrappers.
        /// </summary>
        private readonly TidalSession iTidalSession;
        /// <summary>
        /// Client-wide cancellation source created in the constructor. Every request token is
        /// linked to it, so cancelling it in Dispose cancels the token seen by every request,
        /// including requests issued afterwards.
        /// </summary>
        private readonly CancellationTokenSource iCancellationTokenSource;
        /// <summary>
        /// Supplies the base URIs used by the image and artwork URL builders below; it is not
        /// consulted for API requests.
        /// </summary>
        private readonly TidalSessionOptions iOptions;

        public const String kTidalCodec = "tidalhifi.com";

        /// <summary>
        /// Both arguments must be non-null. They are stored without checks and are first
        /// dereferenced by a request or by a URL builder.
        /// </summary>
        public TidalClient(TidalSession aTidalSession, TidalSessionOptions aOptions)
        {
            iTidalSession = aTidalSession;
            iOptions = aOptions;
            iCancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Builds a path-style image URL from the image service base, the id and a WxH size, always
        /// with a .jpg suffix. With base B, id "x1" and the defaults it yields B/x1/512x512.jpg.
        /// Width and height are unsigned, so negative sizes cannot be passed.
        /// </summary>
        internal string GetImageServiceUri(string aId, uint aWidth = 512, uint aHeight = 512)
        {
            return String.Format("{0}/{1}/{2}x{3}.jpg",
                                 iOptions.ImageServiceBaseUri,
                                 aId,
                                 aWidth,
                                 aHeight);
        }

        /// <summary>
        /// Builds a query-string artwork URL rather than a path. For album 42 at 300 by 200 it
        /// gives ArtworkBaseUri?w=300&amp;h=200&amp;albumid=42. The base URI must not already carry
        /// a query string, because '?' is always appended.
        /// </summary>
        internal string GetAlbumArtworkUri(uint aAlbumId, uint aWidth = 512, uint aHeight = 512)
        {
            return String.Format("{0}?w={1}&h={2}&albumid={3}",
                                 iOptions.ArtworkBaseUri,
                                 aWidth,
                                 aHeight,
                                 aAlbumId);
        }

        /// <summary>
        /// Same shape as the album artwork URL, keyed by artistid instead of albumid.
        /// </summary>
        internal string GetArtistArtworkUri(uint aArtistId, uint aWidth = 512, uint aHeight = 512)
        {
            return String.Format("{0}?w={1}&h={2}&artistid={3}",
                                 iOptions.ArtworkBaseUri,
                                 aWidth,
                                 aHeight,
                                 aArtistId);
        }

        /// <summary>
        /// Keyed by the playlist uuid and ending in a bare artimg flag with no value, e.g.
        /// ...?w=512&amp;h=512&amp;uuid=U&amp;artimg.
        /// </summary>
        internal string GetPlaylistArtworkUri(string aUuid, uint aWidth = 512, uint aHeight = 512)
        {
            return String.Format("{0}?w={1}&h={2}&uuid={3}&artimg",
                                 iOptions.ArtworkBaseUri,
                                 aWidth,
                                 aHeight,
                                 aUuid);
        }

        /// <summary>
        /// Exposes the client-wide token to other types in the assembly, so internal callers can
        /// observe this client's disposal.
        /// </summary>
        internal CancellationToken CancellationToken
        {
            get
            {
                return iCancellationTokenSource.Token;
            }
        }

        /// <summary>
        /// Reads through to the session on every access and is never cached, so it reflects a login
        /// or logout that happens after construction.
        /// </summary>
        public bool IsAuthenticated
        {
            get
            {
                return iTidalSession.IsAuthenticated;
            }
        }

        /// <summary>
        /// Requires an authenticated session and throws synchronously, before any task exists, if
        /// there is none. The user id in the URL comes from UserId.
        /// </summary>
        public Task<Subscription> GetSubscription(CancellationToken aCancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            var request = new RestRequest("users/{userId}/subscription");
            request.AddParameter("userId", UserId, ParameterType.UrlSegment);

            // The continuation is cancelled instead of run when the request task ends cancelled or
            // aCancellationToken fires first, so Result is not read on a cancelled request. A
            // faulted request rethrows from Result and faults the returned task.
            return ExecuteRequest<Subscription>(request, aCancellationToken)
                .ContinueWith(aTask =>
                {
                    // The deserialized body is returned as is, without the Deserialize call that
                    // binds the client and ETag to playlists, artists and albums.
                    Subscription result = aTask.Result.Data;
                    return result;
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Fetches the whole list in one request through GetListSnapshot, with no paging and no
        /// ETag precondition. aType becomes the only URL segment, e.g. "r" requests r/.
        /// </summary>
        public Task<ISnapshot<IBrowseRoot>> GetBrowseRoots(string aType, CancellationToken aCancellationToken)
        {
            return GetListSnapshot<BrowseRoot, IBrowseRoot>(() =>
            {
                var request = new RestRequest("{root}/");
                request.AddParameter("root", aType, ParameterType.UrlSegment);
                return request;
            },
            aBrowseRoot =>
            {
                // Stamps each root with the type it came from. The browse methods that take an
                // IBrowseRoot read RootType back to build {root}/{path}/... URLs.
                aBrowseRoot.RootType = aType;
                return aBrowseRoot;
            },
            aCancellationToken);
        }

        /// <summary>
        /// Throws UnauthenticatedSessionException when the session is not authenticated. Every
        /// overload that defaults the user id reads this property, so those overloads fail
        /// synchronously before building a request.
        /// </summary>
        public string UserId
        {
            get
            {
                if (!iTidalSession.IsAuthenticated)
                {
                    throw new UnauthenticatedSessionException();
                }

                return iTidalSession.UserId;
            }
        }

        /// <summary>
        /// The IBrowseRoot overloads only unpack RootType and Path. The overloads without a
        /// snapshot pass null, which GetSnapshot treats as "send no If-None-Match header".
        /// </summary>
        public Task<ISnapshot<IPlaylist>> BrowsePlaylists(IBrowseRoot aBrowseRoot, CancellationToken aCancellationToken)
        {
            return BrowsePlaylists(aBrowseRoot, null, aCancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> BrowsePlaylists(IBrowseRoot aBrowseRoot, ISnapshot<IPlaylist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return BrowsePlaylists(aBrowseRoot.RootType, aBrowseRoot.Path, aExistingSnapshot, aCancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> BrowsePlaylists(string aRootType, string aPath, CancellationToken aCancellationToken)
        {
            return BrowsePlaylists(aRootType, aPath, null, aCancellationToken);
        }

        /// <summary>
        /// Reads the playlist count under root/path and returns a snapshot that fetches ranges on
        /// demand. The request factory is kept rather than a request, because GetSnapshot and every
        /// later Read need a fresh request to add their own limit and offset.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> BrowsePlaylists(string aRootType, string aPath, ISnapshot<IPlaylist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Playlist, IPlaylist>(() =>
            {
                // With root type r and path p the resource is r/p/playlists; both values fill URL
                // segments.
                var request = new RestRequest("{root}/{path}/playlists");
                request.AddParameter("root", aRootType, ParameterType.UrlSegment);
                request.AddParameter("path", aPath, ParameterType.UrlSegment);
                return request;
            },
            aItem =>
            {
                // Identity cast: each Playlist is returned as IPlaylist without extra processing.
                return aItem;
            },
            aExistingSnapshot,
            aCancellationToken);
        }

        public Task<ISnapshot<IArtist>> BrowseArtists(IBrowseRoot aBrowseRoot, CancellationToken aCancellationToken)
        {
            return BrowseArtists(aBrowseRoot.RootType, aBrowseRoot.Path, null, aCancellationToken);
        }

        public Task<ISnapshot<IArtist>> BrowseArtists(IBrowseRoot aBrowseRoot, ISnapshot<IArtist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return BrowseArtists(aBrowseRoot.RootType, aBrowseRoot.Path, aExistingSnapshot, aCancellationToken);
        }

        public Task<ISnapshot<IArtist>> BrowseArtists(string aRootType, string aPath, CancellationToken aCancellationToken)
        {
            return BrowseArtists(aRootType, aPath, null, aCancellationToken);
        }

        /// <summary>
        /// Same paging flow as BrowsePlaylists, against {root}/{path}/artists.
        /// </summary>
        public Task<ISnapshot<IArtist>> BrowseArtists(string aRootType, string aPath, ISnapshot<IArtist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Artist, IArtist>(() =>
            {
                var request = new RestRequest("{root}/{path}/artists");
                request.AddParameter("root", aRootType, ParameterType.UrlSegment);
                request.AddParameter("path", aPath, ParameterType.UrlSegment);
                return request;
            },
            aItem =>
            {
                return aItem;
            },
            aExistingSnapshot,
            aCancellationToken);
        }

        public Task<ISnapshot<IAlbum>> BrowseAlbums(IBrowseRoot aBrowseRoot, CancellationToken aCancellationToken)
        {
            return BrowseAlbums(aBrowseRoot, null, aCancellationToken);
        }

        public Task<ISnapshot<IAlbum>> BrowseAlbums(IBrowseRoot aBrowseRoot, ISnapshot<IAlbum> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return BrowseAlbums(aBrowseRoot.RootType, aBrowseRoot.Path, aExistingSnapshot, aCancellationToken);
        }

        public Task<ISnapshot<IAlbum>> BrowseAlbums(string aRootType, string aPath, CancellationToken aCancellationToken)
        {
            return BrowseAlbums(aRootType, aPath, null, aCancellationToken);
        }

        /// <summary>
        /// Same paging flow against {root}/{path}/albums.
        /// </summary>
        public Task<ISnapshot<IAlbum>> BrowseAlbums(string aRootType, string aPath, ISnapshot<IAlbum> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Album, IAlbum>(() =>
            {
                var request = new RestRequest("{root}/{path}/albums");
                request.AddParameter("root", aRootType, ParameterType.UrlSegment);
                request.AddParameter("path", aPath, ParameterType.UrlSegment);
                return request;
            },
            aItem =>
            {
                return aItem;
            },
            aExistingSnapshot,
            aCancellationToken);
        }

        public Task<ISnapshot<ITrack>> BrowseTracks(IBrowseRoot aBrowseRoot, CancellationToken aCancellationToken)
        {
            return BrowseTracks(aBrowseRoot, null, aCancellationToken);
        }

        public Task<ISnapshot<ITrack>> BrowseTracks(IBrowseRoot aBrowseRoot, ISnapshot<ITrack> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return BrowseTracks(aBrowseRoot.RootType, aBrowseRoot.Path, aExistingSnapshot, aCancellationToken);
        }

        public Task<ISnapshot<ITrack>> BrowseTracks(string aRootType, string aPath, CancellationToken aCancellationToken)
        {
            return BrowseTracks(aRootType, aPath, null, aCancellationToken);
        }

        /// <summary>
        /// Same paging flow against {root}/{path}/tracks.
        /// </summary>
        public Task<ISnapshot<ITrack>> BrowseTracks(string aRootType, string aPath, ISnapshot<ITrack> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Track, ITrack>(() =>
            {
                var request = new RestRequest("{root}/{path}/tracks");
                request.AddParameter("root", aRootType, ParameterType.UrlSegment);
                request.AddParameter("path", aPath, ParameterType.UrlSegment);
                return request;
            },
            aItem =>
            {
                return aItem;
            },
            aExistingSnapshot,
            aCancellationToken);
        }

        /// <summary>
        /// The shortest overload takes the user id from UserId. An unauthenticated call therefore
        /// throws there, before reaching the explicit-id overload's own check.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> GetUserPlaylists(CancellationToken aCancellationToken)
        {
            return GetUserPlaylists(null, aCancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> GetUserPlaylists(ISnapshot<IPlaylist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetUserPlaylists(this.UserId, aExistingSnapshot, aCancellationToken);
        }

        /// <summary>
        /// Checks authentication even when a user id is passed in, then pages users/{id}/playlists
        /// like the browse methods.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> GetUserPlaylists(string aUserId, ISnapshot<IPlaylist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return GetSnapshot<Playlist, IPlaylist>(() =>
            {
                var request = new RestRequest("users/{id}/playlists");
                request.AddParameter("id", aUserId, ParameterType.UrlSegment);
                return request;
            },
            aItem =>
            {
                return aItem;
            },
            aExistingSnapshot,
            aCancellationToken);
        }

        /// <summary>
        /// Creates the playlist for the session's own user. Throws synchronously via UserId when
        /// not authenticated.
        /// </summary>
        public Task<IPlaylist> CreateUserPlaylist(String aTitle, String aDescription, CancellationToken aCancellationToken)
        {
            return CreateUserPlaylist(this.UserId, aTitle, aDescription, aCancellationToken);
        }

        public Task<IPlaylist> CreateUserPlaylist(String aUserId, String aTitle, String aDescription, CancellationToken aCancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            // POST with GetOrPost parameters, which RestSharp sends as form fields in the body;
            // the id still fills the URL segment.
            RestRequest request = new RestRequest("users/{id}/playlists", Method.POST);
            request.AddParameter("id", aUserId, ParameterType.UrlSegment);
            request.AddParameter("title", aTitle, ParameterType.GetOrPost);
            request.AddParameter("description", aDescription, ParameterType.GetOrPost);

            return ExecuteRequest<Playlist>(request, aCancellationToken).ContinueWith<IPlaylist>(aTask =>
            {
                var playlist = aTask.Result.Data;
                // Deserialize hands the new playlist this client and the response ETag. The edit
                // methods below send aPlaylist.ETag back as If-None-Match.
                playlist.Deserialize(this, GetETag(aTask.Result));
                return playlist;
            },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Makes no authentication check. The uuid fills the URL segment, and the result is bound
        /// to this client the same way as after creation. AddPlaylistTracks also calls this to
        /// refresh the track count.
        /// </summary>
        public Task<IPlaylist> GetPlaylist(string aUuid, CancellationToken aCancellationToken)
        {
            RestRequest request = new RestRequest("playlists/{uuid}");
            request.AddParameter("uuid", aUuid, ParameterType.UrlSegment);

            return ExecuteRequest<Playlist>(request, aCancellationToken)
                .ContinueWith<IPlaylist>(aTask =>
                {
                    var playlist = aTask.Result.Data;
                    playlist.Deserialize(this, GetETag(aTask.Result));
                    return playlist;
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Adds tracks at aPosition by posting their ids, then re-reads the playlist to refresh its
        /// track count. The returned task yields true only when the POST answered 200 OK.
        /// </summary>
        internal Task<bool> AddPlaylistTracks(Playlist aPlaylist, IList<ITrack> aTracks, uint aPosition, CancellationToken aCancellationToken)
        {
            // The position may equal the current count, which appends. With 5 tracks, positions 0
            // to 5 pass and 6 throws ArgumentException synchronously, before any request.
            if (aPosition > aPlaylist.NumberOfTracks)
            {
                throw new ArgumentException(String.Format("Trying to add track(s) to position {0} of a playlist with {1} tracks", aPosition, aPlaylist.NumberOfTracks));
            }

            var request = new RestRequest("playlists/{uuid}/tracks", Method.POST);
            request.AddParameter("uuid", aPlaylist.Uuid, ParameterType.UrlSegment);
            // Track ids become one comma-separated field: tracks 11 and 22 give "11,22", and an
            // empty list gives an empty string.
            var ids = String.Join(",", aTracks.Select(t => t.Id));
            request.AddParameter("trackIds", ids, ParameterType.GetOrPost);
            // No parameter type is given, so the default GetOrPost puts toIndex in the form body
            // alongside trackIds.
            request.AddParameter("toIndex", aPosition);

            // The playlist's stored ETag travels in If-None-Match, the same header the snapshot
            // reads use.
            request.AddHeader("If-None-Match", aPlaylist.ETag);

            return ExecuteRequest<bool>(request, aCancellationToken)
                .ContinueWith<bool>(aTask =>
                {
                    // The new track count comes from a fresh GetPlaylist, which is waited on
                    // inside the continuation. A failed refetch rethrows from Wait and faults the
                    // returned task.
                    var result = GetPlaylist(aPlaylist.Uuid, aCancellationToken);
                    result.Wait();
                    aPlaylist.NumberOfTracks = result.Result.NumberOfTracks;
                    // The ETag rebound here comes from the POST response, not from the refetch,
                    // and it is applied even when the status is not 200.
                    aPlaylist.Deserialize(this, GetETag(aTask.Result));
                    return aTask.Result.StatusCode == HttpStatusCode.OK;
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Saves title and description. The playlist is rebound with the response's ETag whatever
        /// the status, and true means 200 OK.
        /// </summary>
        internal Task<bool> SavePlaylist(Playlist aPlaylist, CancellationToken aCancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            var request = new RestRequest("playlists/{uuid}", Method.POST);
            request.AddParameter("uuid", aPlaylist.Uuid, ParameterType.UrlSegment);
            request.AddParameter("title", aPlaylist.Title, ParameterType.GetOrPost);
            request.AddParameter("description", aPlaylist.Description, ParameterType.GetOrPost);

            request.AddHeader("If-None-Match", aPlaylist.ETag);

            return ExecuteRequest<bool>(request, aCancellationToken)
                .ContinueWith<bool>(aTask =>
                {
                    aPlaylist.Deserialize(this, GetETag(aTask.Result));
                    return aTask.Result.StatusCode == HttpStatusCode.OK;
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Sends DELETE with the stored ETag and reports success only for 204 No Content. Any other
        /// status yields false rather than an exception.
        /// </summary>
        internal Task<bool> DeletePlaylist(Playlist aPlaylist, CancellationToken aCancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            var request = new RestRequest("playlists/{uuid}", Method.DELETE);
            request.AddHeader("If-None-Match", aPlaylist.ETag);
            request.AddParameter("uuid", aPlaylist.Uuid, ParameterType.UrlSegment);

            return ExecuteRequest(request, aCancellationToken)
                .ContinueWith<bool>(aTask =>
                {
                    return aTask.Result.StatusCode == HttpStatusCode.NoContent;
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Fetches one artist without an authentication check and binds it to this client with the
        /// response ETag, like GetAlbum and GetPlaylist.
        /// </summary>
        public Task<IArtist> GetArtist(uint aId, CancellationToken aCancellationToken)
        {
            RestRequest request = new RestRequest("artists/{id}");
            request.AddParameter("id", aId, ParameterType.UrlSegment);

            return ExecuteRequest<Artist>(request, aCancellationToken)
                .ContinueWith<IArtist>(aTask =>
                {
                    var artist = aTask.Result.Data;
                    artist.Deserialize(this, GetETag(aTask.Result));
                    return artist;
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default);
        }

        public Task<IAlbum> GetAlbum(uint aId, CancellationToken aCancellationToken)
        {
            RestRequest request = new RestRequest("albums/{id}");
            request.AddParameter("id", aId, ParameterType.UrlSegment);

            return ExecuteRequest<Album>(request, aCancellationToken)
                .ContinueWith<IAlbum>(aTask =>
                {
                    var album = aTask.Result.Data;
                    album.Deserialize(this, GetETag(aTask.Result));
                    return album;
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default);
        }

        /// <summary>
        /// The filter enum's name, from ToString, becomes the filter query parameter. The rest
        /// follows the GetSnapshot paging flow with an identity cast.
        /// </summary>
        public Task<ISnapshot<IAlbum>> GetArtistAlbums(uint aArtistId, EAlbumTypeFilter aTypeFilter, CancellationToken aCancellationToken)
        {
            return GetArtistAlbums(aArtistId, aTypeFilter, null, aCancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetArtistAlbums(uint aArtistId, EAlbumTypeFilter aTypeFilter, ISnapshot<IAlbum> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Album, IAlbum>(() =>
            {
                var request = new RestRequest("artists/{id}/albums");
                request.AddParameter("id", aArtistId, ParameterType.UrlSegment);
                // The QueryString type keeps the filter in the URL even if the request method
                // changes. An enum value with no named member would send its number instead.
                request.AddParameter("filter", aTypeFilter.ToString(), ParameterType.QueryString);
                return request;
            },
            aItem => aItem,
            aExistingSnapshot,
            aCancellationToken);
        }

        /// <summary>
        /// Pages albums/{id}/tracks; like the other id-based reads, it makes no authentication
        /// check here.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetAlbumTracks(uint aAlbumId, CancellationToken aCancellationToken)
        {
            return GetAlbumTracks(aAlbumId, null, aCancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetAlbumTracks(uint aAlbumId, ISnapshot<ITrack> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Track, ITrack>(() =>
            {
                var request = new RestRequest("albums/{id}/tracks");
                request.AddParameter("id", aAlbumId, ParameterType.UrlSegment);
                return request;
            },
            aItem => aItem,
            aExistingSnapshot,
            aCancellationToken);
        }

        /// <summary>
        /// The playlist is addressed by its string id in the URL segment, and its tracks are paged
        /// through GetSnapshot.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetPlaylistTracks(string aPlaylistId, CancellationToken aCancellationToken)
        {
            return GetPlaylistTracks(aPlaylistId, null, aCancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetPlaylistTracks(string aPlaylistId, ISnapshot<ITrack> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Track, ITrack>(() =>
            {
                var request = new RestRequest("playlists/{id}/tracks");
                request.AddParameter("id", aPlaylistId, ParameterType.UrlSegment);
                return request;
            },
            aItem => aItem,
            aExistingSnapshot,
            aCancellationToken);
        }

        /// <summary>
        /// The search overloads differ only in resource and item type; each sends the query text
        /// unchanged.
        /// </summary>
        public Task<ISnapshot<IAlbum>> SearchAlbums(String aQuery, CancellationToken aCancellationToken)
        {
            return SearchAlbums(aQuery, null, aCancellationToken);
        }

        public Task<ISnapshot<IAlbum>> SearchAlbums(String aQuery, ISnapshot<IAlbum> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Album, IAlbum>(() =>
            {
                var request = new RestRequest("search/albums");
                // The default GetOrPost type on a GET request places the query in the query
                // string.
                request.AddParameter("query", aQuery);
                return request;
            },
            aItem => aItem,
            aExistingSnapshot,
            aCancellationToken);
        }

        public Task<ISnapshot<IArtist>> SearchArtists(String aQuery, CancellationToken aCancellationToken)
        {
            return SearchArtists(aQuery, null, aCancellationToken);
        }

        public Task<ISnapshot<IArtist>> SearchArtists(String aQuery, ISnapshot<IArtist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Artist, IArtist>(() =>
            {
                var request = new RestRequest("search/artists");
                request.AddParameter("query", aQuery);
                return request;
            },
            aItem => aItem,
            aExistingSnapshot,
            aCancellationToken);
        }

        public Task<ISnapshot<ITrack>> SearchTracks(String aQuery, CancellationToken aCancellationToken)
        {
            return SearchTracks(aQuery, null, aCancellationToken);
        }

        public Task<ISnapshot<ITrack>> SearchTracks(String aQuery, ISnapshot<ITrack> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Track, ITrack>(() =>
            {
                var request = new RestRequest("search/tracks");
                request.AddParameter("query", aQuery);
                return request;
            },
            aItem => aItem,
            aExistingSnapshot,
            aCancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> SearchPlaylists(String aQuery, CancellationToken aCancellationToken)
        {
            return SearchPlaylists(aQuery, null, aCancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> SearchPlaylists(String aQuery, ISnapshot<IPlaylist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Playlist, IPlaylist>(() =>
            {
                var request = new RestRequest("search/playlists");
                request.AddParameter("query", aQuery);
                return request;
            },
            aItem => aItem,
            aExistingSnapshot,
            aCancellationToken);
        }

        /// <summary>
        /// The favourite lists are paged through GetSnapshot like the others, but each item arrives
        /// wrapped. This overload chain resolves the user id via UserId.
        /// </summary>
        public Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(CancellationToken aCancellationToken)
        {
            return GetUserFavouriteAlbums(null, aCancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(ISnapshot<IAlbum> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetUserFavouriteAlbums(this.UserId, aExistingSnapshot, aCancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(string aUserId, ISnapshot<IAlbum> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            // Favourite<Album> is the deserialized element type, so Read calls Deserialize on the
            // wrapper first; the cast function then unwraps it.
            return GetSnapshot<Favourite<Album>, IAlbum>(() =>
            {
                var request = new RestRequest("users/{id}/favorites/albums");
                request.AddParameter("id", aUserId, ParameterType.UrlSegment);
                return request;
            },
            aSrc =>
            {
                // Binds the inner album to this client using the wrapper's own ETag rather than
                // the page ETag, then returns only the inner item.
                aSrc.Item.Deserialize(this, aSrc.ETag);
                return aSrc.Item;
            },
            aExistingSnapshot,
            aCancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> GetUserFavouritePlaylists(CancellationToken aCancellationToken)
        {
            return GetUserFavouritePlaylists(null, aCancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> GetUserFavouritePlaylists(ISnapshot<IPlaylist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetUserFavouritePlaylists(this.UserId, aExistingSnapshot, aCancellationToken);
        }

        /// <summary>
        /// Same wrapper-and-unwrap flow as favourite albums, applied to playlists.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> GetUserFavouritePlaylists(string aUserId, ISnapshot<IPlaylist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return GetSnapshot<Favourite<Playlist>, IPlaylist>(() =>
            {
                var request = new RestRequest("users/{id}/favorites/playlists");
                request.AddParameter("id", aUserId, ParameterType.UrlSegment);
                return request;
            },
            aSrc =>
            {
                aSrc.Item.Deserialize(this, aSrc.ETag);
                return aSrc.Item;
            },
            aExistingSnapshot,
            aCancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetUserFavouriteTracks(CancellationToken aCancellationToken)
        {
            return GetUserFavouriteTracks(null, aCancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetUserFavouriteTracks(ISnapshot<ITrack> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetUserFavouriteTracks(this.UserId, aExistingSnapshot, aCancellationToken);
        }

        /// <summary>
        /// Same wrapper-and-unwrap flow, applied to tracks.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetUserFavouriteTracks(string aUserId, ISnapshot<ITrack> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return GetSnapshot<Favourite<Track>, ITrack>(() =>
            {
                var request = new RestRequest("users/{id}/favorites/tracks");
                request.AddParameter("id", aUserId, ParameterType.UrlSegment);
                return request;
            },
            aSrc =>
            {
                aSrc.Item.Deserialize(this, aSrc.ETag);
                return aSrc.Item;
            },
            aExistingSnapshot,
            aCancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetUserFavouriteArtists(CancellationToken aCancellationToken)
        {
            return GetUserFavouriteArtists(null, aCancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetUserFavouriteArtists(ISnapshot<IArtist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetUserFavouriteArtists(this.UserId, aExistingSnapshot, aCancellationToken);
        }

        /// <summary>
        /// Same wrapper-and-unwrap flow, applied to artists.
        /// </summary>
        public Task<ISnapshot<IArtist>> GetUserFavouriteArtists(string aUserId, ISnapshot<IArtist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return GetSnapshot<Favourite<Artist>, IArtist>(() =>
            {
                var request = new RestRequest("users/{id}/favorites/artists");
                request.AddParameter("id", aUserId, ParameterType.UrlSegment);
                return request;
            },
            aSrc =>
            {
                aSrc.Item.Deserialize(this, aSrc.ETag);
                return aSrc.Item;
            },
            aExistingSnapshot,
            aCancellationToken);
        }

        /// <summary>
        /// Marks an album as a favourite for the session user; UserId throws when not
        /// authenticated.
        /// </summary>
        public Task AddUserFavouriteAlbum(uint aAlbumId, CancellationToken aCancellationToken)
        {
            return AddUserFavouriteAlbum(this.UserId, aAlbumId, aCancellationToken);
        }

        /// <summary>
        /// POSTs albumId as a form field to the user's album favourites. The returned Task has no
        /// result value; it completes when the request task completes.
        /// </summary>
        public Task AddUserFavouriteAlbum(string aUserId, uint aAlbumId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("users/{id}/favorites/albums", Method.POST);
            request.AddParameter("id", aUserId, ParameterType.UrlSegment);
            request.AddParameter("albumId", aAlbumId, ParameterType.GetOrPost);
            var task = ExecuteRequest(request, aCancellationToken);
            task.SuppressFinalizerExceptions();
            return task;
        }

        public Task DeleteUserFavouriteAlbum(uint aAlbumId, CancellationToken aCancellationToken)
        {
            return DeleteUserFavouriteAlbum(this.UserId, aAlbumId, aCancellationToken);
        }

        /// <summary>
        /// Unlike adding, removal puts the album id in the URL path and uses DELETE.
        /// </summary>
        public Task DeleteUserFavouriteAlbum(String aUserId, uint aAlbumId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("users/{id}/favorites/albums/{albumId}", Method.DELETE);
            request.AddParameter("id", aUserId, ParameterType.UrlSegment);
            request.AddParameter("albumId", aAlbumId, ParameterType.UrlSegment);
            var task = ExecuteRequest(request, aCancellationToken);
            task.SuppressFinalizerExceptions();
            return task;
        }

        public Task AddUserFavouriteArtist(uint aArtistId, CancellationToken aCancellationToken)
        {
            return AddUserFavouriteArtist(this.UserId, aArtistId, aCancellationToken);
        }

        /// <summary>
        /// Artist variant of the favourite add: POSTs artistId as a form field.
        /// </summary>
        public Task AddUserFavouriteArtist(string aUserId, uint aArtistId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("users/{id}/favorites/artists", Method.POST);
            request.AddParameter("id", aUserId, ParameterType.UrlSegment);
            request.AddParameter("artistId", aArtistId, ParameterType.GetOrPost);
            var task = ExecuteRequest(request, aCancellationToken);
            task.SuppressFinalizerExceptions();
            return task;
        }

        public Task DeleteUserFavouriteArtist(uint aArtistId, CancellationToken aCancellationToken)
        {
            return DeleteUserFavouriteArtist(this.UserId, aArtistId, aCancellationToken);
        }

        /// <summary>
        /// Removes via DELETE with the artist id as the last path segment.
        /// </summary>
        public Task DeleteUserFavouriteArtist(string aUserId, uint aArtistId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("users/{id}/favorites/artists/{artistId}", Method.DELETE);
            request.AddParameter("id", aUserId, ParameterType.UrlSegment);
            request.AddParameter("artistId", aArtistId, ParameterType.UrlSegment);
            var task = ExecuteRequest(request, aCancellationToken);
            task.SuppressFinalizerExceptions();
            return task;
        }

        public Task AddUserFavouritePlaylist(String aPlaylistUuid, CancellationToken aCancellationToken)
        {
            return AddUserFavouritePlaylist(this.UserId, aPlaylistUuid, aCancellationToken);
        }

        /// <summary>
        /// Playlists are favourited by uuid string, posted in the uuid field.
        /// </summary>
        public Task AddUserFavouritePlaylist(string aUserId, String aPlaylistUuid, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("users/{id}/favorites/playlists", Method.POST);
            request.AddParameter("id", aUserId, ParameterType.UrlSegment);
            request.AddParameter("uuid", aPlaylistUuid, ParameterType.GetOrPost);
            var task = ExecuteRequest(request, aCancellationToken);
            task.SuppressFinalizerExceptions();
            return task;
        }

        public Task DeleteUserFavouritePlaylist(string aPlaylistUuid, CancellationToken aCancellationToken)
        {
            return DeleteUserFavouritePlaylist(this.UserId, aPlaylistUuid, aCancellationToken);
        }

        /// <summary>
        /// Removes via DELETE with the playlist uuid as the last path segment.
        /// </summary>
        public Task DeleteUserFavouritePlaylist(string aUserId, String aPlaylistUuid, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("users/{id}/favorites/playlists/{uuid}", Method.DELETE);
            request.AddParameter("id", aUserId, ParameterType.UrlSegment);
            request.AddParameter("uuid", aPlaylistUuid, ParameterType.UrlSegment);
            var task = ExecuteRequest(request, aCancellationToken);
            task.SuppressFinalizerExceptions();
            return task;
        }

        public Task AddUserFavouriteTrack(uint aTrackId, CancellationToken aCancellationToken)
        {
            return AddUserFavouriteTrack(this.UserId, aTrackId, aCancellationToken);
        }

        /// <summary>
        /// Track variant of the favourite add: POSTs trackId as a form field.
        /// </summary>
        public Task AddUserFavouriteTrack(string aUserId, uint aTrackId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("users/{id}/favorites/tracks", Method.POST);
            request.AddParameter("id", aUserId, ParameterType.UrlSegment);
            request.AddParameter("trackId", aTrackId, ParameterType.GetOrPost);
            var task = ExecuteRequest(request, aCancellationToken);
            task.SuppressFinalizerExceptions();
            return task;
        }

        public Task DeleteUserFavouriteTrack(uint aTrackId, CancellationToken aCancellationToken)
        {
            return DeleteUserFavouriteTrack(this.UserId, aTrackId, aCancellationToken);
        }

        /// <summary>
        /// Removes via DELETE with the track id as the last path segment.
        /// </summary>
        public Task DeleteUserFavouriteTrack(string aUserId, uint aTrackId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("users/{id}/favorites/tracks/{trackId}", Method.DELETE);
            request.AddParameter("id", aUserId, ParameterType.UrlSegment);
            request.AddParameter("trackId", aTrackId, ParameterType.UrlSegment);
            var task = ExecuteRequest(request, aCancellationToken);
            task.SuppressFinalizerExceptions();
            return task;
        }

        /// <summary>
        /// Recommendation lists page like the browse lists, with an identity cast and no favourite
        /// wrapper.
        /// </summary>
        public Task<ISnapshot<IAlbum>> GetUserRecommendedAlbums(CancellationToken aCancellationToken)
        {
            return GetUserRecommendedAlbums(null, aCancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetUserRecommendedAlbums(ISnapshot<IAlbum> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetUserRecommendedAlbums(this.UserId, aExistingSnapshot, aCancellationToken);
        }

        /// <summary>
        /// Checks authentication again, because the user id may be passed in directly.
        /// </summary>
        public Task<ISnapshot<IAlbum>> GetUserRecommendedAlbums(string aUserId, ISnapshot<IAlbum> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return GetSnapshot<Album, IAlbum>(() =>
            {
                var request = new RestRequest("users/{id}/recommendations/albums");
                request.AddParameter("id", aUserId, ParameterType.UrlSegment);
                return request;
            },
            aItem => aItem,
            aExistingSnapshot,
            aCancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetUserRecommendedTracks(CancellationToken aCancellationToken)
        {
            return GetUserRecommendedTracks(null, aCancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetUserRecommendedTracks(ISnapshot<ITrack> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetUserRecommendedTracks(this.UserId, aExistingSnapshot, aCancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetUserRecommendedTracks(string aUserId, ISnapshot<ITrack> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return GetSnapshot<Track, ITrack>(() =>
            {
                var request = new RestRequest("users/{id}/recommendations/tracks");
                request.AddParameter("id", aUserId, ParameterType.UrlSegment);
                return request;
            },
            aItem => aItem,
            aExistingSnapshot,
            aCancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetUserRecommendedArtists(CancellationToken aCancellationToken)
        {
            return GetUserRecommendedArtists(null, aCancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetUserRecommendedArtists(ISnapshot<IArtist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetUserRecommendedArtists(this.UserId, aExistingSnapshot, aCancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetUserRecommendedArtists(string aUserId, ISnapshot<IArtist> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return GetSnapshot<Artist, IArtist>(() =>
            {
                var request = new RestRequest("users/{id}/recommendations/artists");
                request.AddParameter("id", aUserId, ParameterType.UrlSegment);
                return request;
            },
            aItem => aItem,
            aExistingSnapshot,
            aCancellationToken);
        }

        /// <summary>
        /// Returns a snapshot that describes the whole collection without downloading it. The first
        /// request asks for zero items to learn the total and the ETag; the snapshot later calls
        /// Read with the same request factory to fetch ranges. If aExistingSnapshot is given and
        /// the server answers 304 Not Modified, that same snapshot object is returned instead of a
        /// new one.
        /// </summary>
        Task<ISnapshot<TDest>> GetSnapshot<TSource, TDest>(Func<IRestRequest> aRequestFn, Func<TSource, TDest> aCastFn,
                                                          ISnapshot<TDest> aExistingSnapshot, CancellationToken aCancellationToken)
            where TSource : IDeserializable<TidalClient>
        {
            var request = aRequestFn();

            // Limit 0 and offset 0 request no items, only the envelope with the total count, which
            // keeps the first call small whatever the collection size.
            request.AddParameter("limit", 0);
            request.AddParameter("offset", 0);

            if (aExistingSnapshot != null)
            {
                // Lets the server answer 304 when the collection is unchanged since the existing
                // snapshot's ETag.
                request.AddHeader("If-None-Match", aExistingSnapshot.ETag);
            }

            var task = ExecuteRequest<DeserializableFragment<TSource>>(request, aCancellationToken)
                .ContinueWith<ISnapshot<TDest>>(aTask =>
                {
                    // A 304 short-circuits before Data is read, so the existing snapshot is reused
                    // with its own reader and ETag.
                    if (aTask.Result.StatusCode == HttpStatusCode.NotModified)
                    {
                        return aExistingSnapshot;
                    }
                    var result = aTask.Result.Data;
                    // The reader below captures this ETag, so every page read is compared against
                    // the ETag of this first response.
                    var etag = this.GetETag(aTask.Result);
                    return new Snapshot<TSource, TDest>(result.Total,
                                                        etag,
                                                        (aIndex, aCount, aClientCancellationToken, aCallback, aErrorCallback, aModifiedCallback) =>
                                                        {
                                                            // Each range request rebuilds the request from
                                                            // aRequestFn. The caller's path and filter
                                                            // parameters are therefore repeated on every page,
                                                            // and the first request's limit and offset are not
                                                            // carried over.
                                                            this.Read(aRequestFn, aIndex, aCount, etag, aClientCancellationToken, aCallback,
                                                                      aErrorCallback, aModifiedCallback, aCastFn);
                                                        });
                },
                                      aCancellationToken,
                                      TaskContinuationOptions.NotOnCanceled,
                                      TaskScheduler.Default);

            task.SuppressFinalizerExceptions();

            return task;
        }

        /// <summary>
        /// Fetches the entire list in one request, with no limit, offset or If-None-Match, and
        /// wraps it in a ListSnapshot that applies aCastFn; GetBrowseRoots uses it.
        /// </summary>
        Task<ISnapshot<TDest>> GetListSnapshot<TSource, TDest>(Func<IRestRequest> aRequestFn, Func<TSource, TDest> aCastFn,
                                                             CancellationToken aCancellationToken)
            where TSource : IDeserializable<TidalClient>
        {
            var request = aRequestFn();

            var task = ExecuteRequest<List<TSource>>(request, aCancellationToken)
                .ContinueWith<ISnapshot<TDest>>(aTask =>
                {
                    var result = aTask.Result.Data;
                    foreach (var item in result)
                    {
                        // Every item is bound to this client with the same response ETag before
                        // the list is wrapped.
                        item.Deserialize(this, GetETag(aTask.Result));
                    }
                    return new ListSnapshot<TSource, TDest>(result, aCastFn, GetETag(aTask.Result));
                },
                                      aCancellationToken,
                                      TaskContinuationOptions.NotOnCanceled,
                                      TaskScheduler.Default);

            task.SuppressFinalizerExceptions();

            return task;
        }

        /// <summary>
        /// Every typed request passes through here. The linked source fires if either the client is
        /// disposed or the caller cancels, and the session receives that combined token.
        /// </summary>
        private Task<IRestResponse<T>> ExecuteRequest<T>(IRestRequest request, CancellationToken aCancellationToken) where T : new()
        {
            // Because the tokens are linked, no method needs to check disposal itself. For
            // example, Dispose during a page read cancels that read's token even though the
            // caller's token is untouched.
            var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationTokenSource.Token, aCancellationToken);
            var task = iTidalSession.Execute<T>(request, tokenSource.Token);

            task.SuppressFinalizerExceptions();

            return task;
        }

        /// <summary>
        /// Untyped twin used where only the status code matters, such as playlist deletion and
        /// favourite changes.
        /// </summary>
        private Task<IRestResponse> ExecuteRequest(IRestRequest request, CancellationToken aCancellationToken)
        {
            var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationTokenSource.Token, aCancellationToken);
            var task = iTidalSession.Execute(request, tokenSource.Token);

            task.SuppressFinalizerExceptions();

            return task;
        }

        /// <summary>
        /// Fetches one page for a snapshot and reports through callbacks instead of a returned
        /// task. aCallback gets the fragment, aErrorCallback gets any failure, and
        /// aModifiedCallback fires first when the collection has changed since the snapshot.
        /// </summary>
        void Read<TSource, TDest>(Func<IRestRequest> aRequestFn, uint aIndex, uint aCount, string aETag, CancellationToken aCancellationToken,
            Action<IFragment<TDest>> aCallback, Action<Exception> aErrorCallback, Action aModifiedCallback,
            Func<TSource, TDest> aCastFn)
            where TSource : IDeserializable<TidalClient>
        {
            var request = aRequestFn();

            // Count maps to limit and index to offset, so aIndex 40 and aCount 20 request items 40
            // to 59.
            request.AddParameter("limit", aCount);
            request.AddParameter("offset", aIndex);

            // The continuation uses NotOnCanceled, so a cancelled request or token skips it
            // entirely and neither callback is invoked.
            ExecuteRequest<DeserializableFragment<TSource>>(request, aCancellationToken)
                .ContinueWith(aTask =>
                {
                    try
                    {
                        var etag = GetETag(aTask.Result);

                        // Only a real mismatch signals a change; if either ETag is missing,
                        // nothing is reported. With snapshot ETag "a" and page ETag "b",
                        // aModifiedCallback runs and the page is still delivered afterwards.
                        if (!string.IsNullOrEmpty(etag) && !string.IsNullOrEmpty(aETag) && etag != aETag)
                        {
                            aModifiedCallback();
                        }

                        var result = aTask.Result.Data;
                        // Items are bound to this client with the page's ETag, not the snapshot's.
                        foreach (var item in result.Items)
                        {
                            item.Deserialize(this, etag);
                        }
                        // The fragment starts at aIndex, the offset requested. Select is deferred,
                        // so aCastFn runs when the fragment's items are enumerated.
                        var fragment = new Fragment<TDest>(aIndex, result.Items.Select(i => aCastFn(i)));
                        aCallback(fragment);
                    }
                    catch (AggregateException ae)
                    {
                        ae.Handle(e => true);

                        aErrorCallback(aTask.Exception.InnerException);
                    }
                    catch (Exception e)
                    {
                        aErrorCallback(e);
                    }
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Returns the value of the header named exactly "ETag" (the name comparison is
        /// case-sensitive), or null when absent. Throws InvalidOperationException if the response
        /// carries more than one such header.
        /// </summary>
        string GetETag(IRestResponse aResponse)
        {
            return
                aResponse.Headers
                .Where(h => h.Name == "ETag")
                .Select(h => (string)h.Value)
                .SingleOrDefault();
        }

        /// <summary>
        /// Cancels the client-wide source, which cancels every request token linked to it,
        /// including those of requests made later. The session is left to its owner.
        /// </summary>
        public void Dispose()
        {
            iCancellationTokenSource.Cancel();
        }
    }
}

/*
 * Wraps a remote radio directory's HTTP endpoints (Browse, Search, Describe, Account and Preset
 * handlers) in task-returning calls built on RestSharp requests. Each public method builds a
 * request and hands it to one of a few private snapshot builders, which run it through
 * ExecuteRequest on the shared session. Their thread-pool continuations deserialize the response
 * with the response ETag and wrap the items in a snapshot. Browse results that carry child lists
 * are cached by key, so BrowseWithKey can later serve them without a network call, and BrowseHome
 * empties that cache. Dispose cancels the client-wide token that is linked into every request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using RestSharp;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn
{

    public class TuneInClient : IDisposable
    {
        /// <summary>
        /// Shared session that executes every request and holds the username and password used for
        /// authenticated calls.
        /// </summary>
        private readonly TuneInSession iTuneInSession;
        /// <summary>
        /// Client-wide cancellation source. Each request token is linked to it, so cancelling it in
        /// Dispose stops all outstanding requests at once.
        /// </summary>
        private readonly CancellationTokenSource iCancellationTokenSource;
        /// <summary>
        /// Supplies BaseUri, which is stripped from absolute links before they are sent and
        /// prefixed to the synthetic home entry's link.
        /// </summary>
        private readonly TuneInSessionOptions iOptions;
        public const string kTuneInCodec = "tunein.com";
        /// <summary>
        /// Cache of child lists from browse results, keyed by body Key or Text. Access is
        /// synchronised by locking the dictionary, and it is filled on thread-pool continuations.
        /// </summary>
        private readonly Dictionary<string, List<Child>> BrowseResults;
        
        /// <summary>
        /// Only stores its arguments and creates a fresh cancellation source and an empty cache, so
        /// no request is sent until a browse or describe call is made.
        /// </summary>
        public TuneInClient(TuneInSession aTuneInSession, TuneInSessionOptions aOptions)
        {
            iTuneInSession = aTuneInSession;
            iOptions = aOptions;
            iCancellationTokenSource = new CancellationTokenSource();
            BrowseResults = new Dictionary<string, List<Child>>();
        }

        /// <summary>
        /// Exposes the client-wide token rather than a linked one, so it is cancelled only by
        /// Dispose.
        /// </summary>
        internal CancellationToken CancellationToken
        {
            get
            {
                return iCancellationTokenSource.Token;
            }
        }

        public bool IsAuthenticated
        {
            get
            {
                return iTuneInSession.IsAuthenticated;
            }
        }

        public string Username
        {
            get
            {
                return iTuneInSession.Username;
            }
            set
            {
                iTuneInSession.Username = value;
            }
        }

        /// <summary>
        /// Write-only: the value is passed straight to the session and cannot be read back through
        /// this client.
        /// </summary>
        public string Password
        {
            set
            {
                iTuneInSession.Password = value;
            }
        }

        /// <summary>
        /// Lets callers check the cache before calling BrowseWithKey, which throws
        /// KeyNotFoundException on a missing key.
        /// </summary>
        public bool HasData(string aKey)
        {
            lock (BrowseResults)
            {
                return BrowseResults.ContainsKey(aKey);
            }
        }

        /// <summary>
        /// Takes an absolute link from an earlier response and turns it into a relative request by
        /// cutting off as many leading characters as BaseUri has. For example, if BaseUri is 10
        /// characters and aUri is those 10 followed by "/Browse.ashx?id=s1", the request path
        /// becomes "/Browse.ashx?id=s1". A link shorter than BaseUri makes Remove throw
        /// ArgumentOutOfRangeException inside the request factory.
        /// </summary>
        public Task<ISnapshot<IBody>> BrowseIntoBody(string aUri, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Body, IBody>(
                delegate
                {
                    var Uri = aUri.Remove(0, iOptions.BaseUri.Length);
                    var request = new RestRequest(Uri);
                    return request;
                },
                aItem => aItem,
                null,
                aCancellationToken
            );
        }

        /// <summary>
        /// Uses the same prefix stripping as BrowseIntoBody but deserializes children. Because
        /// TDest is IChild, GetSnapshot's body-only filtering and caching are skipped here.
        /// </summary>
        public Task<ISnapshot<IChild>> BrowseIntoChild(string aUri, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Child, IChild>(
                delegate
                {
                    var Uri = aUri.Remove(0, iOptions.BaseUri.Length);
                    var request = new RestRequest(Uri);
                    return request;
                },
                aItem => aItem,
                null,
                aCancellationToken
            );
        }

        /// <summary>
        /// Served entirely from the in-memory cache filled by earlier body browses, so no request
        /// is sent and the snapshot carries an empty tag.
        /// </summary>
        public Task<ISnapshot<IChild>> BrowseWithKey(string aKey, CancellationToken aCancellationToken)
        {
            return GetSnapshotWithKey(
                aItem => aItem,
                null,
                aCancellationToken,
                aKey
                );
        }

        /// <summary>
        /// The continuation runs unless the request was cancelled. If the request faulted, reading
        /// aTask.Result rethrows, so the returned task faults as well. The root is deserialized
        /// with the response ETag before it is handed back.
        /// </summary>
        public Task<IRadioRoot> DescribeRadio(string aId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("Describe.ashx");
            request.AddParameter("id", aId, ParameterType.QueryString);
            return ExecuteRequest<RadioRoot>(request, CancellationToken).ContinueWith<IRadioRoot>(
                (aTask) =>
                {
                    var root = aTask.Result.Data;

                    var tag = GetETag(aTask.Result);
                    root.Deserialize(this, tag);
                    return root;
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default
            );
        }

        /// <summary>
        /// Same request shape as DescribeRadio, but the response is deserialized as a program root
        /// instead of a radio root.
        /// </summary>
        public Task<IProgramRoot> DescribeProgram(string aId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("Describe.ashx");
            request.AddParameter("id", aId, ParameterType.QueryString);
            return ExecuteRequest<ProgramRoot>(request, CancellationToken).ContinueWith<IProgramRoot>(
                (aTask) =>
                {
                    var root = aTask.Result.Data;

                    var tag = GetETag(aTask.Result);
                    root.Deserialize(this, tag);
                    return root;
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default
            );
        }

        /// <summary>
        /// Clears the key cache before fetching the home list, so keys cached under an earlier tree
        /// cannot be served after a fresh home browse. The home response itself does not refill the
        /// cache; only later body browses through GetSnapshot do.
        /// </summary>
        public Task<ISnapshot<IBody>> BrowseHome(CancellationToken aCancellationToken)
        {
            lock (BrowseResults)
            {
                BrowseResults.Clear();
            }
            return GetHomeSnapshot(
                delegate
                {
                    var request = new RestRequest("Browse.ashx");
                    return request;
                },
                aItem => aItem,
                null,
                iCancellationTokenSource.Token
            );
        }

        public Task<ISnapshot<IBody>> BrowseByID(string aId, CancellationToken aCancellationToken)
        {
            return BrowseByID(aId, null, aCancellationToken);
        }

        /// <summary>
        /// Passing an existing snapshot lets a NotModified response return that snapshot unchanged.
        /// With the overload that passes null, a NotModified response yields a null snapshot.
        /// </summary>
        public Task<ISnapshot<IBody>> BrowseByID(string aId, ISnapshot<IBody> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Body, IBody>(
                delegate
                {
                    var request = new RestRequest("Browse.ashx");
                    request.AddParameter("id", aId, ParameterType.QueryString);

                    return request;
                },
                aItem => aItem,
                aExistingSnapshot,
                aCancellationToken
            );
        }

        /// <summary>
        /// Same as BrowseByID, plus a filter query parameter. It never reuses an earlier snapshot.
        /// </summary>
        public Task<ISnapshot<IBody>> BrowseByIDWithFilter(string aId, string aFilter, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Body, IBody>(
                delegate
                {
                    var request = new RestRequest("Browse.ashx");
                    request.AddParameter("filter", aFilter, ParameterType.QueryString);
                    request.AddParameter("id", aId, ParameterType.QueryString);

                    return request;
                },
                aItem => aItem,
                null,
                aCancellationToken
            );
        }

        public Task<ISnapshot<ISchedule>> GetRadioSchedule(string aStationId, CancellationToken aCancellationToken)
        {
            return GetRadioSchedule(aStationId, null, aCancellationToken);
        }

        /// <summary>
        /// Adds c=schedule to the Browse request and deserializes each body item as a Schedule.
        /// </summary>
        public Task<ISnapshot<ISchedule>> GetRadioSchedule(string aStationId, ISnapshot<ISchedule> aExisitingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Schedule, ISchedule>(
                delegate
                {
                    var request = new RestRequest("Browse.ashx");
                    request.AddParameter("c", "schedule", ParameterType.QueryString);
                    request.AddParameter("id", aStationId, ParameterType.QueryString);
                    return request;
                },
                aItem => aItem,
                aExisitingSnapshot,
                aCancellationToken
            );
        }

        public Task<ISnapshot<ITopic>> GetProgramTopics(string aStationId, CancellationToken aCancellationToken)
        {
            return GetProgramTopics(aStationId, null, aCancellationToken);
        }

        /// <summary>
        /// Adds c=topics to the Browse request and deserializes each body item as a Topic.
        /// </summary>
        public Task<ISnapshot<ITopic>> GetProgramTopics(string aStationId, ISnapshot<ITopic> aExisitingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Topic, ITopic>(
                delegate
                {
                    var request = new RestRequest("Browse.ashx");
                    request.AddParameter("c", "topics", ParameterType.QueryString);
                    request.AddParameter("id", aStationId, ParameterType.QueryString);
                    return request;
                },
                aItem => aItem,
                aExisitingSnapshot,
                aCancellationToken
            );
        }

        public Task<ISnapshot<IBody>> SearchStations(string aQuery, CancellationToken aCancellationToken)
        {
            return SearchStations(aQuery, null, aCancellationToken);
        }

        /// <summary>
        /// Runs the search and then passes the result through CleanSearchSnapshot with "stations".
        /// That step may replace a heading page with the children of its matching section. The
        /// clean-up continuation runs only when the search completed successfully, so a faulted or
        /// cancelled search leaves the returned task cancelled.
        /// </summary>
        public Task<ISnapshot<IBody>> SearchStations(string aQuery, ISnapshot<IBody> aExisitingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSearchSnapshot(
                delegate
                {
                    var request = new RestRequest("Search.ashx");
                    request.AddParameter("query", aQuery, ParameterType.QueryString);
                    request.AddParameter("types", "station", ParameterType.QueryString);
                    return request;
                },
                aItem => aItem,
                aExisitingSnapshot,
                aCancellationToken
            ).ContinueWith(
                (aTask) =>
                {
                    return CleanSearchSnapshot(aTask.Result, aCancellationToken, "stations");
                },
                aCancellationToken,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.Default
            );
        }

        public Task<ISnapshot<IBody>> SearchShows(string aQuery, CancellationToken aCancellationToken)
        {
            return SearchShows(aQuery, null, aCancellationToken);
        }

        /// <summary>
        /// Same pipeline as SearchStations with types=show, and the clean-up looks for a "shows"
        /// section.
        /// </summary>
        public Task<ISnapshot<IBody>> SearchShows(string aQuery, ISnapshot<IBody> aExisitingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSearchSnapshot(
                delegate
                {
                    var request = new RestRequest("Search.ashx");
                    request.AddParameter("query", aQuery, ParameterType.QueryString);
                    request.AddParameter("types", "show", ParameterType.QueryString);
                    return request;
                },
                aItem => aItem,
                aExisitingSnapshot,
                aCancellationToken
            ).ContinueWith(
                (aTask) =>
                {
                    return CleanSearchSnapshot(aTask.Result, aCancellationToken, "shows");
                },
                aCancellationToken,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.Default
            );
        }

        public Task<ISnapshot<IBody>> SearchByArtist(string aQuery, CancellationToken aCancellationToken)
        {
            return SearchByArtist(aQuery, null, aCancellationToken);
        }

        /// <summary>
        /// Returns GetSearchSnapshot's result directly. It gets the invalid-result filtering but
        /// not the heading-page clean-up used by the station and show searches.
        /// </summary>
        public Task<ISnapshot<IBody>> SearchByArtist(string aQuery, ISnapshot<IBody> aExisitingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSearchSnapshot(
                delegate
                {
                    var request = new RestRequest("Search.ashx");
                    request.AddParameter("query", aQuery, ParameterType.QueryString);
                    request.AddParameter("c", "artist", ParameterType.QueryString);
                    request.AddParameter("types", "station", ParameterType.QueryString);
                    return request;
                },
                aItem => aItem,
                aExisitingSnapshot,
                aCancellationToken
            );
        }

        /// <summary>
        /// Returns true only when the response head status equals 200. This call goes to the
        /// session directly with the client-wide token, so it cannot be cancelled per call.
        /// </summary>
        public Task<bool> VerifyCredentials(string aPassword)
        {
            var request = new RestRequest("Account.ashx", Method.POST);
            request.AddParameter("c", "auth", ParameterType.QueryString);
            request.AddParameter("password", aPassword, ParameterType.GetOrPost);

            var task = iTuneInSession.Execute<Response>(request, CancellationToken).ContinueWith(aTask => aTask.Result.Data.Head.Status == 200);
            task.SuppressFinalizerExceptions();
            return task;
        }

        /// <summary>
        /// Lists the account's preset folders. The password-required flag is left at its default of
        /// false here.
        /// </summary>
        public Task<ISnapshot<IFolder>> UserFolders(CancellationToken aCancellationToken)
        {
            return UserFolders(null, aCancellationToken);
        }

        public Task<ISnapshot<IFolder>> UserFolders(ISnapshot<IFolder> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Folder, IFolder>(
                delegate
                {
                    var request = new RestRequest("Preset.ashx");
                    request.AddParameter("c", "listFolders", ParameterType.QueryString);
                    return request;
                },
                aItem => aItem,
                aExistingSnapshot,
                aCancellationToken
            );
        }

        /// <summary>
        /// Declared as Task but the continuation produces a bool, where an empty response body
        /// counts as success. Callers that need the result can cast to Task&lt;bool&gt;. The true
        /// flag asks the session for a password-authenticated call, as every Preset mutation below
        /// does.
        /// </summary>
        public Task AddUserPreset(string aId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("Preset.ashx");
            request.AddParameter("c", "add", ParameterType.QueryString);
            request.AddParameter("id", aId, ParameterType.QueryString);
            return ExecuteRequest<Response>(request, CancellationToken, true).ContinueWith(
                (aTask) =>
                {
                    var response = aTask.Result.Data;

                    return response.Body.Count == 0;
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default
            );
        }

        /// <summary>
        /// Like the single-argument overload, but also sends folderId so the preset is added to
        /// that folder. An empty response body counts as success.
        /// </summary>
        public Task<bool> AddUserPreset(string aFolderId, string aId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("Preset.ashx");
            request.AddParameter("c", "add", ParameterType.QueryString);
            request.AddParameter("folderId", aFolderId, ParameterType.QueryString);
            request.AddParameter("id", aId, ParameterType.QueryString);
            return ExecuteRequest<Response>(request, CancellationToken, true).ContinueWith(
                (aTask) =>
                {
                    var response = aTask.Result.Data;

                    return response.Body.Count == 0;
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default
            );
        }

        /// <summary>
        /// Success is reported the same way as in AddUserPreset: true when the response body is
        /// empty. The declared return type is Task.
        /// </summary>
        public Task RemoveUserPreset(string aId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("Preset.ashx");
            request.AddParameter("c", "remove", ParameterType.QueryString);
            request.AddParameter("id", aId, ParameterType.QueryString);
            return ExecuteRequest<Response>(request, CancellationToken, true).ContinueWith(
                (aTask) =>
                {
                    var response = aTask.Result.Data;

                    return response.Body.Count == 0;
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default
            );
        }

        /// <summary>
        /// Success is judged by the first body item's text rather than by an empty body. An empty
        /// body makes Body[0] throw, so the returned task faults.
        /// </summary>
        public Task<bool> AddFolder(string aName, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("Preset.ashx");
            request.AddParameter("c", "addFolder", ParameterType.QueryString);
            request.AddParameter("name", aName, ParameterType.QueryString);
            return ExecuteRequest<Response>(request, CancellationToken, true).ContinueWith(
                (aTask) =>
                {
                    var response = aTask.Result.Data;

                    return response.Body[0].Text == "Folder added";
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default
            );
        }

        /// <summary>
        /// Deletes a folder by id. Success is an empty response body.
        /// </summary>
        public Task<bool> RemoveFolder(string aId, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("Preset.ashx");
            request.AddParameter("c", "removeFolder", ParameterType.QueryString);
            request.AddParameter("folderId", aId, ParameterType.QueryString);
            return ExecuteRequest<Response>(request, CancellationToken, true).ContinueWith(
                (aTask) =>
                {
                    var response = aTask.Result.Data;

                    return response.Body.Count == 0;
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default
            );
        }

        /// <summary>
        /// Sends both the folder id and the new name. Success is an empty response body.
        /// </summary>
        public Task<bool> RenameFolder(string aId, string aNewName, CancellationToken aCancellationToken)
        {
            var request = new RestRequest("Preset.ashx");
            request.AddParameter("c", "renameFolder", ParameterType.QueryString);
            request.AddParameter("folderId", aId, ParameterType.QueryString);
            request.AddParameter("name", aNewName, ParameterType.QueryString);
            return ExecuteRequest<Response>(request, CancellationToken, true).ContinueWith(
                (aTask) =>
                {
                    var response = aTask.Result.Data;

                    return response.Body.Count == 0;
                },
                aCancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default
            );
        }

        /// <summary>
        /// Shared pipeline for list responses. It builds the request, executes it, and on success
        /// deserializes every item with the response ETag. A NotModified status returns
        /// aExistingSnapshot, which is null when the caller had none. If the request faults or is
        /// cancelled, the OnlyOnRanToCompletion continuation is cancelled, so the returned task
        /// ends cancelled rather than faulted.
        /// </summary>
        private Task<ISnapshot<TDest>> GetSnapshot<TSource, TDest>(
            Func<IRestRequest> aRequestFn,
            Func<TSource, TDest> aCastFn,
            ISnapshot<TDest> aExistingSnapshot,
            CancellationToken aCancellationToken
        ) where TSource : IDeserializable<TuneInClient>
        {
            var request = aRequestFn();
            var task = ExecuteRequest<ExactResponse<TSource>>(request, aCancellationToken)
                .ContinueWith<ISnapshot<TDest>>(
                    delegate(Task<IRestResponse<ExactResponse<TSource>>> aTask)
                    {
                        if (aTask.Result.StatusCode == System.Net.HttpStatusCode.NotModified)
                        {
                            return aExistingSnapshot;
                        }
                        
                        var result = aTask.Result.Data.Body;

                        var tag = GetETag(aTask.Result);

                        // Items to drop are collected here and removed after the loop, because
                        // removing from result while iterating it would throw
                        // InvalidOperationException.
                        var list = new List<TSource>();
                        
                        foreach (var item in result)
                        {
                            item.Deserialize(this, tag);
                            
                           // Filtering and caching apply only when bodies are requested. Other
                           // element types pass through after deserialization.
                           if (typeof(TDest) == typeof(IBody))
                           {
                               var body = item as IBody;
                               // A body with an Id that fails IsValid is dropped from the snapshot
                               // and is not cached. A body without an Id is kept even if it would
                               // fail IsValid.
                               if(body.Id != null && !body.IsValid())
                               {
                                   list.Add(item);
                                   continue;
                               }
                               
                               if (body.Children != null)
                               {
                                    // When Key is missing, Text becomes the key and is written
                                    // back onto the body. For example, a body with Text "Music",
                                    // no Key and three children is cached under "Music", and
                                    // BrowseWithKey("Music") later returns those three children.
                                    if (body.Key == null && body.Text != null)
                                    {
                                        body.Key = body.Text;    
                                    }
                                    AddToCache(body.Key, body.Children);    
                               }                               
                           }                            
                        }
                        
                        foreach (var item in list)
                        {
                            result.Remove(item);
                        }
                        // The snapshot wraps the same list that was deserialized, after invalid
                        // bodies have been removed, together with the ETag.
                        return new ListSnapshot<TSource, TDest>(result, aCastFn, tag);                      
                    },
                    aCancellationToken,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.Default
                );
            
            task.SuppressFinalizerExceptions();
            
            return task;
        }
        
        /// <summary>
        /// A variant of the body pipeline for the home page. It does no validity filtering or
        /// caching, and it adds one extra entry to the list.
        /// </summary>
        private Task<ISnapshot<IBody>> GetHomeSnapshot(
            Func<IRestRequest> aRequestFn,
            Func<Body, IBody> aCastFn,
            ISnapshot<IBody> aExistingSnapshot,
            CancellationToken aCancellationToken
        )
        {
            var request = aRequestFn();
            var task = ExecuteRequest<ExactResponse<Body>>(request, aCancellationToken)
                .ContinueWith<ISnapshot<IBody>>(
                    delegate(Task<IRestResponse<ExactResponse<Body>>> aTask)
                    {

                        if (aTask.Result.StatusCode == System.Net.HttpStatusCode.NotModified)
                        {
                            return aExistingSnapshot;
                        }

                        var result = aTask.Result.Data.Body;

                        var tag = GetETag(aTask.Result);

                        // The synthetic entry is added before the deserialize loop, so it is
                        // deserialized with the same tag as the server items. Its key
                        // "kHomePopular" is only a label; this method never adds it to the cache.
                        result.Add(new Body() { Text = "Random TuneIn Selection", Key = "kHomePopular", Link=iOptions.BaseUri + "/Browse.ashx?c=popular", Type="outline"} );
                        foreach (var item in result)
                        {
                            item.Deserialize(this, tag);
                        }

                        return new ListSnapshot<Body, IBody>(result, aCastFn, tag);
                    },
                    aCancellationToken,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.Default
                );

            task.SuppressFinalizerExceptions();

            return task;
        }

        /// <summary>
        /// Search variant of the body pipeline. Items for which IsInvalidSearchResult is true are
        /// dropped before deserialization, and no caching is done.
        /// </summary>
        private Task<ISnapshot<IBody>> GetSearchSnapshot(
            Func<IRestRequest> aRequestFn,
            Func<Body, IBody> aCastFn,
            ISnapshot<IBody> aExistingSnapshot,
            CancellationToken aCancellationToken
        )
        {
            var request = aRequestFn();
            var task = ExecuteRequest<ExactResponse<Body>>(request, aCancellationToken)
                .ContinueWith<ISnapshot<IBody>>(
                    delegate(Task<IRestResponse<ExactResponse<Body>>> aTask)
                    {

                        if (aTask.Result.StatusCode == System.Net.HttpStatusCode.NotModified)
                        {
                            return aExistingSnapshot;
                        }
                        var result = aTask.Result.Data.Body;

                        var tag = GetETag(aTask.Result);

                        var list = new List<Body>();

                        foreach (var item in result)
                        {
                            if(item.IsInvalidSearchResult())
                            {
                                list.Add(item);
                                continue;
                            }
                            item.Deserialize(this, tag);
                        }

                        // Removal happens after the loop for the same reason as in GetSnapshot:
                        // the list cannot be modified while it is being enumerated.
                        foreach (var item in list)
                        {
                            result.Remove(item);
                        }
                        return new ListSnapshot<Body, IBody>(result, aCastFn, tag);
                    },
                    aCancellationToken,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.Default
                );

            task.SuppressFinalizerExceptions();

            return task;
        }

        /// <summary>
        /// Runs on the thread pool so the cache lookup has the same task-returning shape as the
        /// network calls. A missing key throws KeyNotFoundException inside the task, which then
        /// faults. aExistingSnapshot is not consulted.
        /// </summary>
        private Task<ISnapshot<IChild>> GetSnapshotWithKey(
            Func<Child, IChild> aCastFn,
            ISnapshot<IChild> aExistingSnapshot,
            CancellationToken aCancellationToken,
            string aKey
        )
        {
            var task = Task.Factory.StartNew<ISnapshot<IChild>>(
                delegate
                {
                    List<Child> result;
                    lock (BrowseResults)
                    {
                        // The lock guards only the lookup. The returned list is the cached
                        // instance itself, so a later AddToCache under the same key replaces the
                        // entry but does not change a snapshot already built.
                        result = BrowseResults[aKey];
                    }

                    var tag = String.Empty;

                    return new ListSnapshot<Child, IChild>(result, aCastFn, tag);
                },
                aCancellationToken
            );

            task.SuppressFinalizerExceptions();

            return task;
        }

        /// <summary>
        /// Cancelling the shared source cancels every request issued through ExecuteRequest, since
        /// each one uses a token linked to it.
        /// </summary>
        public void Dispose()
        {
            iCancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Links the client-wide token with the caller's token, so either Dispose or the caller can
        /// cancel the request. The password flag is passed on to the session unchanged.
        /// </summary>
        private Task<IRestResponse<T>> ExecuteRequest<T>(IRestRequest request, CancellationToken aCancellationToken, bool aPasswordRequired = false) where T : new()
        {
            var source = CancellationTokenSource.CreateLinkedTokenSource(iCancellationTokenSource.Token, aCancellationToken);

            var task = iTuneInSession.Execute<T>(request, source.Token, aPasswordRequired);
            task.SuppressFinalizerExceptions();
            return task;
        }


        /// <summary>
        /// Non-generic twin of ExecuteRequest&lt;T&gt; for responses that need no typed
        /// deserialization.
        /// </summary>
        private Task<IRestResponse> ExecuteRequest(IRestRequest request, CancellationToken aCancellationToken, bool aPasswordRequired = false)
        {
            var source = CancellationTokenSource.CreateLinkedTokenSource(iCancellationTokenSource.Token, aCancellationToken);
            var task = iTuneInSession.Execute(request, source.Token, aPasswordRequired);
            task.SuppressFinalizerExceptions();
            return task;
        }

        /// <summary>
        /// Adds or replaces, so the most recent browse result for a key always wins.
        /// </summary>
        private void AddToCache(string aKey, List<Child> aChildren)
        {
            lock (BrowseResults)
            {
                if (!BrowseResults.Keys.Contains(aKey))
                {
                    BrowseResults.Add(aKey, aChildren);
                }
                else
                {
                    BrowseResults[aKey] = aChildren;
                }
            }
        }

        private string GetETag(IRestResponse aResponse)
        {
            // Returns null when the response has no ETag header. SingleOrDefault throws
            // InvalidOperationException if the header appears more than once.
            return aResponse.Headers.Where(h => h.Name == "ETag").Select(h => (string)h.Value).SingleOrDefault();
        }

        private ISnapshot<IBody> CleanSearchSnapshot(ISnapshot<IBody> aSnapshot, CancellationToken aCancellationToken, string aSearch) // If the first 5 results are a FP then we got a disambiguation page, must now proccess that
        {
            ISnapshot<IBody> snapshot = null;
            // Lower-case section headings. Any of these among the first five results marks the
            // response as a heading page instead of a plain result list.
            var listToCheck = new string[]{"local stations", "shows", "stations", "all stations", "by genre"};

            // The Read callbacks may run on another thread, so this event blocks the calling
            // thread until a callback has set snapshot.
            ManualResetEvent wh = new ManualResetEvent(false);

            // Only the first five items are inspected. For example, first items "Local Stations",
            // "Shows" and "Stations" match the list case-insensitively, so isFP becomes true.
            aSnapshot.Read(0, 5, aCancellationToken,
                aFragment =>
                {
                    bool isFP = false;
                    foreach (var item in aFragment.Data)
                    {
                        foreach (var list in listToCheck)
                        {
                            // Comparison is done on lower-cased text, so headings match regardless
                            // of the server's capitalisation.
                            isFP |= item.Text.ToLower() == list;
                        }
                    }

                    if (isFP)
                    {
                        IBody result;
                        try
                        {
                            // For a station search, either a "stations" or an "all stations"
                            // heading is accepted. For example, with aSearch "shows" and items
                            // "Stations" and "Shows", the "Shows" body is picked and its children
                            // become the new snapshot.
                            if (aSearch == "stations")
                            {
                                result = aFragment.Data.Single(b => b.Text.ToLower() == aSearch || b.Text.ToLower() == "all stations");    
                            }
                            else
                            {
                                result = aFragment.Data.Single(b => b.Text.ToLower() == aSearch);
                            }
                            
                        }
                        catch
                        {
                            result = new Body() { Children = new List<Child>() };
                        }
                        snapshot = result.Children.ChildToBody();
                    }
                    else
                    {
                        // No headings were found, so the original search results are returned
                        // unchanged.
                        snapshot = aSnapshot;
                    }
                    wh.Set();
            },
            aException =>
            {
                // If the read fails, the original snapshot is kept rather than the error being
                // surfaced.
                snapshot = aSnapshot;
                wh.Set();
            },
            null);

            // Waits at most two seconds. If no callback has run by then, snapshot is still null
            // and the empty snapshot below is returned.
            wh.WaitOne(2000);
            wh.Dispose();

            if (snapshot != null)
            {
                return snapshot;
            }
            // Fallback for a timed-out read: an empty list with an empty tag, so callers always
            // receive a snapshot.
            return new ListSnapshot<IBody>(new List<IBody>(), String.Empty);
        }

    }
}

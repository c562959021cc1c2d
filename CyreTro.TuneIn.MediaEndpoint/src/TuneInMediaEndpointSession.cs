/*
 * Serves browse and search requests for the TuneIn endpoint as watchable snapshots of media data.
 * Browse and Match must run on the watchable thread; each one cancels the previous request's token
 * source and creates a fresh linked one, so a superseded request never delivers its result. Both
 * go through CreateSnapshot, which runs a client task and, on success, moves back onto the
 * watchable thread to wrap the result in a CachingWatchableSnapshot. That snapshot is stored as
 * the current Snapshot before the caller's callback runs. Faults go to OnError, which reports a
 * generic error through the Error action unless the request was cancelled.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn.MediaEndpoint
{
    internal partial class TuneInMediaEndpointSession : IMediaEndpointSession
    {
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly TuneInClient iClient;
        private readonly TuneInMediaDatumFactory iFactory;
        private readonly DisposeHandler iDisposeHandler;
        private readonly CancellationToken iCancellationToken;
        /// <summary>
        /// Shared task that completes with an empty list snapshot; unknown data and rejected
        /// searches reuse it so they still finish through the normal snapshot callback.
        /// </summary>
        private readonly Task<ISnapshot<IBody>> iEmptyTask;
        /// <summary>
        /// Maps each searchable tag to the client search it triggers; Match returns an empty result
        /// for any tag that is not a key here.
        /// </summary>
        private readonly Dictionary<ITag, Func<string, CancellationToken, Task<ISnapshot<IBody>>>> iSwitch;

        private Action<MediaEndpointSessionError> iErrorAction;
        /// <summary>
        /// Last snapshot delivered by a request callback; null until the first request completes.
        /// </summary>
        private IWatchableSnapshot<IMediaDatum> iSnapshot;
        /// <summary>
        /// Token source of the request in flight, linked to the session-wide token so that
        /// cancelling either one stops the request.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;

        public TuneInMediaEndpointSession(ITagManager aTagManager, IWatchableThread aWatchableThread, TuneInClient aClient, CancellationToken aCancellationToken, TuneInMediaDatumFactory aFactory)
        {
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iClient = aClient;
            iDisposeHandler = new DisposeHandler();
            iCancellationToken = aCancellationToken;
            iFactory = aFactory;
            iEmptyTask = Task.Factory.StartNew<ISnapshot<IBody>>( () => new ListSnapshot<IBody>(new List<IBody>(), String.Empty) );

            iSwitch = new Dictionary<ITag, Func<string, CancellationToken, Task<ISnapshot<IBody>>>>()
                {
                    { iTagManager.System.Path, (aValue, aToken) => iClient.SearchStations(aValue, aToken) },
                    { iTagManager.System.Folder, (aValue, aToken) => iClient.SearchShows(aValue, aToken) },
                    { iTagManager.System.Root, (aValue, aToken) => iClient.SearchByArtist(aValue, aToken) }
                };
        }

        /// <summary>
        /// Chooses a browse strategy from the datum: null means the home level, a datum carrying
        /// the Image.Codec tag is dispatched on that tag's values, and any other datum yields an
        /// empty listing.
        /// </summary>
        public void Browse(IMediaDatum aDatum, Action aCallback)
        {
            iWatchableThread.Assert();

            // Cancelling first makes the old request's continuations see cancellation and drop
            // their results instead of overwriting iSnapshot.
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }

            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationToken);
            CancellationToken token = iCancellationTokenSource.Token;

            if (aDatum == null)
            {
                // HOME - We have no data, this is the root level.
                CreateSnapshot<IBody>
                    (
                        () => iClient.BrowseHome(token),
                        (IBody aItem) => iFactory.CreateContainer(null, aItem),
                        token,
                        CreateSnapshotCallback(aCallback));
            }
            else if (aDatum[iTagManager.Image.Codec] != null)
            {
                // Values are tried in order: Key and ID fall through to the next value when their
                // handler returns false, and Link always ends the loop. For example, values Key
                // then Link, with a key that is neither a home category nor held by the client,
                // browse the link. If no value is handled, no snapshot is created and aCallback is
                // not called.
                foreach (string type in aDatum[iTagManager.Image.Codec].Values)
                {
                    switch(type)
                    {
                        case "Key":
                        {
                            if (BrowseWithKey(aDatum, token, aCallback))
                                return;

                            break;
                        }
                        case "ID":
                        {
                            if (BrowseWithId(aDatum, token, aCallback))
                                return;
                            break;
                        }
                        case "Link":
                        {
                            BrowseWithLink(aDatum, token, aCallback);
                            return;
                        }
                    }
                }
            }
            else
            {
                // BROWSE_EMPTY - We don't know what this is because it wasn't created by us.
                CreateSnapshot<IBody>
                    (
                        () => iEmptyTask,
                        (IBody aItem) => iFactory.CreateContainer(null, aItem),
                        token,
                        CreateSnapshotCallback(aCallback));
            }
        }

        /// <summary>
        /// Reads the key type from Image.Width. The two home category keys browse children of the
        /// link in Image.Height; otherwise a key the client has data for is browsed directly.
        /// Returns false when neither applies, so Browse can try the next codec value.
        /// </summary>
        private bool BrowseWithKey(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            string keyType = aDatum[iTagManager.Image.Width].Value;
            bool processed = false;

            // Home keys are tested before HasData, so a home key that is also in the client's data
            // still takes the home-category path.
            if (keyType == "kHomePopular" || keyType == "kHomeBest")
            {
                // BROWSE_KEY_HOME - This is a home category.
                CreateSnapshot<IChild>
                    (
                        () => iClient.BrowseIntoChild(aDatum[iTagManager.Image.Height].Value, token),
                        (IChild aItem) => CreateFunction(aDatum, aItem),
                        token,
                        CreateSnapshotCallback(aCallback));

                processed = true;
            }
            else if (iClient.HasData(aDatum[iTagManager.Image.Width].Value))
            {
                // BROWSE_KEY - We do this second as we can still get a key that is in our data.
                CreateSnapshot<IChild>
                    (
                        () => iClient.BrowseWithKey(aDatum[iTagManager.Image.Width].Value, token),
                        (IChild aItem) => CreateFunction(aDatum, aItem),
                        token,
                        CreateSnapshotCallback(aCallback));

                processed = true;
            }
            return processed;
        }

        /// <summary>
        /// Passes the Image.Type value to the describe calls. Returns true when the datum is
        /// handled, and also when the describe call failed or was cancelled, so Browse stops.
        /// Returns false when the type is neither a station nor a show, or when the describe result
        /// has an empty body.
        /// </summary>
        private bool BrowseWithId(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            string type = aDatum[iTagManager.Image.Type].Value;
            bool processed = false;

            if (type.IsStation())
            {
                // BROWSE_STATION - We have a radio element to process.
                Task<IRadioRoot> Radio = iClient.DescribeRadio(type, token);

                // Waiting blocks the watchable thread until the describe call finishes; a fault or
                // cancellation is reported through the error callback instead of being thrown.
                if (!Described(Radio, token))
                {
                    return true;
                }

                // Only the first body entry is used; the datum is updated from it before the
                // schedule listing is built.
                if (Radio.Result.Body.Count() > 0)
                {
                    iFactory.AddToRadio(aDatum, Radio.Result.Body[0]);

                    // The lambda re-reads the completed describe result, so a change-triggered
                    // refetch calls GetSchedule again on the same entry without describing again.
                    CreateSnapshot<ISchedule>
                        (
                            () => Radio.Result.Body[0].GetSchedule(),
                            (ISchedule aItem) => iFactory.CreateSchedule(aDatum, aItem),
                            token,
                            CreateSnapshotCallback(aCallback));

                    processed = true;
                }
            }
            else if (type.IsShow())
            {
                // BROWSE_STATION - We have a program element to process.
                Task<IProgramRoot> Program = iClient.DescribeProgram(type, token);

                if (!Described(Program, token))
                {
                    return true;
                }

                if (Program.Result.Body.Count() > 0)
                {
                    iFactory.AddToProgram(aDatum, Program.Result.Body[0]);

                    CreateSnapshot<ITopic>
                        (
                            () => Program.Result.Body[0].GetTopics(),
                            (ITopic aItem) => iFactory.CreateTopic(aDatum, aItem),
                            token,
                            CreateSnapshotCallback(aCallback));

                    processed = true;
                }
            }
            return processed;
        }

        private void BrowseWithLink(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            // BROWSE_LINK - We have a link that we can process.
            CreateSnapshot<IBody>
                (
                    () => iClient.BrowseIntoBody(aDatum[iTagManager.Image.Height].Value, token),
                    (IBody aItem) => CreateFunction(aDatum, aItem),
                    token,
                    CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Items that have an id and are a station or show become radio data under aDatum; all
        /// others, including a station without an id, become containers.
        /// </summary>
        private IMediaDatum CreateFunction(IMediaDatum aDatum, IBody aItem)
        {
            if (aItem.Id != null && aItem.IsStationOrShow())
                return iFactory.CreateRadio(aDatum, aItem);

            return iFactory.CreateContainer(aDatum, aItem);
        }

        /// <summary>
        /// Applies the same rule as the IBody overload to child items from key and home-category
        /// browsing.
        /// </summary>
        private IMediaDatum CreateFunction(IMediaDatum aDatum, IChild aItem)
        {
            if (aItem.Id != null && aItem.IsStationOrShow())
                return iFactory.CreateRadio(aDatum, aItem);

            return iFactory.CreateContainer(aDatum, aItem);
        }

        /// <summary>
        /// Set-only; OnError reads the action when it reports, so the current value at that moment
        /// is used.
        /// </summary>
        public Action<MediaEndpointSessionError> Error
        {
            set { iErrorAction = value; }
        }

        /// <summary>
        /// Search entry point: the tag selects the client search from iSwitch, and results are
        /// created without a parent datum. For example, a System.Folder tag runs SearchShows on
        /// aValue.
        /// </summary>
        public void Match(ITag aTag, string aValue, Action aCallback)
        {
            iWatchableThread.Assert();

            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }

            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationToken);
            CancellationToken token = iCancellationTokenSource.Token;

            // These two literal values, or an unmapped tag, produce an empty result through
            // iEmptyTask without calling the client, but aCallback still runs.
            if (aValue == "aa1" || aValue == "aa2" || !iSwitch.ContainsKey(aTag))
            {
                CreateSnapshot<IBody> 
                    ( 
                        () => iEmptyTask, 
                        (IBody aItem) => iFactory.CreateSearchResult(null, aItem), 
                        token, 
                        CreateSnapshotCallback(aCallback));
            }
            else
            {
                CreateSnapshot<IBody>
                    (
                        () => iSwitch[aTag].Invoke(aValue, token),
                        (IBody aItem) => iFactory.CreateSearchResult(null, aItem),
                        token,
                        CreateSnapshotCallback(aCallback));
            }
        }

        /// <summary>
        /// Stores the delivered snapshot before notifying the caller, so the caller can read
        /// Snapshot inside its callback.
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
        /// Keeps aSnapshotFn rather than only its task, so a change-triggered retry can restart the
        /// same fetch. aRetryOnChanged is true for first requests and false for retries.
        /// </summary>
        private void CreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn, CancellationToken aCancellationToken, 
            Action<IWatchableSnapshot<IMediaDatum>> aCallback, bool aRetryOnChanged = true)
        {
            Task<ISnapshot<T>> task = aSnapshotFn();
            // Passing the request token cancels this continuation once the request is superseded,
            // so a stale result is not processed.
            task.ContinueWith(aTask => OnSnapshotSuccess(aTask, aSnapshotFn, aFactoryFn, aCancellationToken, aCallback, aRetryOnChanged), aCancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
            // Runs for both faults and cancellations but reports only faults. It takes no token,
            // so it still runs after cancellation and then skips the report.
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    AggregateException e = t.Exception;
                    // Suppress callback if we're cancelling - Task is completing
                    if (!aCancellationToken.IsCancellationRequested)
                    {
                        // Only the first inner exception is passed on, and OnError does not
                        // inspect it.
                        OnError(e.InnerException);
                    }
                }
            }, TaskContinuationOptions.NotOnRanToCompletion);
        }

        /// <summary>
        /// Called on a pool thread. All work is moved to the watchable thread, and cancellation is
        /// checked again there because a newer request may have started while this was queued.
        /// </summary>
        private void OnSnapshotSuccess<T>(Task<ISnapshot<T>> aTask, Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn, CancellationToken aCancellationToken, 
            Action<IWatchableSnapshot<IMediaDatum>> aCallback, bool aRetryOnChanged = true)
        {
            iWatchableThread.Schedule(() =>
            {
                // Suppress callback if we're cancelling - Task is completing
                if (aCancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // A completed task with a null snapshot delivers nothing, so aCallback is not
                // called.
                if (aTask.Result != null)
                {
                    // The last delegate is the item-changed handler. On a first request it reruns
                    // the whole fetch once with retry disabled, so a change seen by the refetched
                    // snapshot triggers no further refetch.
                    aCallback(new CachingWatchableSnapshot<T>(iWatchableThread, aTask.Result, aFactoryFn, OnError,
                        () =>
                        {
                            // Item Changed
                            if (aRetryOnChanged)
                            {
                                // Rescheduled and rechecked against the token, so a change
                                // reported after a newer request has started does not begin a
                                // stale refetch.
                                iWatchableThread.Schedule(() =>
                                {
                                    if (!aCancellationToken.IsCancellationRequested)
                                    {
                                        // Can't just call Browse, as we lost the original datum
                                        CreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback, false);
                                    }
                                });
                            }
                        }));
                }
            });
        }

        /// <summary>
        /// Waits for a describe call; false, with the error reported unless the browse was cancelled,
        /// when it faulted or was cancelled.
        /// </summary>
        private bool Described(Task aDescribe, CancellationToken aToken)
        {
            try
            {
                // Wait throws AggregateException for both a faulted task and a cancelled task, and
                // both cases end up in the catch below.
                aDescribe.Wait();
                return true;
            }
            catch (AggregateException e)
            {
                // A cancelled browse returns false silently, so BrowseWithId returns true and
                // nothing is delivered for that request.
                if (!aToken.IsCancellationRequested)
                {
                    OnError(e.InnerException);
                }
                return false;
            }
        }

        /// <summary>
        /// Every failure is reported as Generic, whatever the exception. The report is scheduled so
        /// the Error action runs on the watchable thread, and it is dropped if no action was set.
        /// </summary>
        private void OnError(Exception aException)
        {
            iWatchableThread.Schedule(() =>
            {
                if (iErrorAction != null)
                {
                    iErrorAction(MediaEndpointSessionError.Generic);
                }
            });
        }

        /// <summary>
        /// Returns null until a request first delivers a snapshot; after that it holds the latest
        /// delivered one.
        /// </summary>
        public IWatchableSnapshot<IMediaDatum> Snapshot
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iSnapshot;
                }
            }
        }

        /// <summary>
        /// Must run on the watchable thread. Cancels the request in flight so pending continuations
        /// drop their results, then clears the source so the next cancellation check sees no active
        /// request.
        /// </summary>
        public void Dispose()
        {
            iWatchableThread.Assert();
            iDisposeHandler.Dispose();
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource = null;
            }
        }
    }
}

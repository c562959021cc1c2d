/*
 * Keeps a cached map from item keys to favourite handles and publishes it through a watchable. A
 * refresh asks the supplied function for a snapshot and reads a changed snapshot into a fresh
 * dictionary through the factory. It then swaps that dictionary in on the watchable thread and
 * publishes a new Favourites view, unless a newer refresh or Dispose cancelled it. Toggling a
 * favourite cancels any refresh in flight, runs the favourite's toggle and then forces a refresh.
 * One lock guards the dictionary, the last snapshot, the token source and the refresh time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using ohLog;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Holds no data of its own: lookups go to the collection's current dictionary. A new instance
    /// is published on each refresh so that watchers see a changed value.
    /// </summary>
    internal class Favourites<T> : IFavourites
    {
        private FavouritesCollection<T> iCollection;

        public Favourites(FavouritesCollection<T> aCollection)
        {
            iCollection = aCollection;
        }

        public IFavourite this[IMediaDatum aMediaDatum]
        {
            get { return iCollection[aMediaDatum]; }
        }
    }

    public class Favourite : IFavourite
    {
        private Func<bool, CancellationToken, Task> iToggleAction;
        private string iId;

        public Favourite(string aId, Func<bool, CancellationToken, Task> aToggleAction)
        {
            iId = aId;
            iToggleAction = aToggleAction;
        }

        public string Id
        {
            get
            {
                return iId;
            }
        }

        public Task ToggleFavourited(bool aState)
        {
            // Toggles always run with no cancellation token.
            return iToggleAction(aState, CancellationToken.None).SuppressFinalizerExceptions();
        }

        public override string ToString()
        {
            return iId.ToString();
        }
    }

    public class FavouritesCollection<T> : IFavouritesCollection, IDisposable
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly Watchable<IFavourites> iWatchableFavourites;
        private readonly ILog iLog;
        private readonly object iLock;
        private readonly Func<ISnapshot<T>, CancellationToken, Task<ISnapshot<T>>> iRefreshFn;
        private readonly Func<IMediaDatum, string> iItemKeyFn;
        private IDictionary<string, IFavourite> iFavourites;
        private readonly IFavouritesFactory<T> iFactory;
        ISnapshot<T> iFavouritesResult;
        /// <summary>
        /// Refresh(false) does nothing until this long has passed since the last published refresh.
        /// </summary>
        private static readonly TimeSpan kRefreshThreshold = TimeSpan.FromMinutes(3);
        private CancellationTokenSource iCancellationTokenSourceRefresh;
        /// <summary>
        /// Set at construction and each time a refresh publishes; a failed or cancelled refresh
        /// leaves it unchanged.
        /// </summary>
        private DateTime iLastRefresh;
        private bool iDisposed;

        public FavouritesCollection(IWatchableThread aWatchableThread, IFavouritesFactory<T> aFactory, ILog aLog, Func<ISnapshot<T>, CancellationToken, Task<ISnapshot<T>>> aRefreshFn, Func<IMediaDatum, string> aItemKeyFn)
        {
            iWatchableThread = aWatchableThread;
            iLog = aLog;
            iRefreshFn = aRefreshFn;
            iLock = new object();
            iItemKeyFn = aItemKeyFn;

            iFavourites = new Dictionary<string, IFavourite>();

            iWatchableFavourites = new Watchable<IFavourites>(iWatchableThread, "FavouritesManager.WatchableFavourites", new Favourites<T>(this));

            iFactory = aFactory;

            iLastRefresh = DateTime.Now;
            // The first load must be forced, since iLastRefresh was just set to now.
            Refresh(true);
        }

        public IWatchable<IFavourites> WatchableFavourites
        {
            get
            {
                return iWatchableFavourites;
            }
        }

        public Task ToggleFavourited(IMediaDatum aMediaDatum, bool aState)
        {
            lock (iLock)
            {
                if (iCancellationTokenSourceRefresh != null)
                {
                    // Cancelling here stops a refresh in flight from publishing a list read before
                    // the toggle.
                    iCancellationTokenSourceRefresh.Cancel();
                }
                iCancellationTokenSourceRefresh = new CancellationTokenSource();

                var favourite = GetOrCreateFavourite(aMediaDatum);
                
                // The forced refresh after the toggle runs whether the toggle succeeded or failed,
                // but not once the collection is disposed.
                return favourite.ToggleFavourited(aState).ContinueWith(t =>
                {
                    lock (iLock)
                    {
                        if (!iDisposed)
                        {
                            Refresh(true);
                        }
                    }
                });
            }
        }

        public void Refresh(bool aForce)
        {
            lock (iLock)
            {
                // Example: if the last refresh was four minutes ago, Refresh(false) runs, because
                // the three-minute threshold has passed; if it was two minutes ago, the call
                // returns without doing anything.
                if (aForce || iLastRefresh.Add(kRefreshThreshold) < DateTime.Now)
                {
                    if (iCancellationTokenSourceRefresh != null)
                    {
                        // Each refresh cancels the previous one, so only the most recently started
                        // refresh can publish.
                        iCancellationTokenSourceRefresh.Cancel();
                    }
                    iCancellationTokenSourceRefresh = new CancellationTokenSource();
                    var cancelToken = iCancellationTokenSourceRefresh.Token;

                    // The last published snapshot is passed to the refresh function. The
                    // continuation is skipped if this refresh has been cancelled.
                    iRefreshFn(iFavouritesResult, cancelToken).ContinueWith(t =>
                    {
                        var result = t.Result;
                        // A returned object that is the same reference as the current snapshot is
                        // treated as unchanged and is not read again.
                        if (iFavouritesResult == null || iFavouritesResult != result)
                        {
                            var newDict = new Dictionary<string, IFavourite>();
                            ReadSnapshot(result, newDict, cancelToken).ContinueWith(t2 =>
                            {
                                // A failed read leaves the current favourites published.
                                if (t2.Exception != null)
                                {
                                    return;
                                }
                                iWatchableThread.Schedule(() =>
                                {
                                    // Checked on the watchable thread before publishing, so a
                                    // refresh cancelled by a later refresh, a toggle or Dispose
                                    // does not overwrite newer state.
                                    if (!cancelToken.IsCancellationRequested)
                                    {
                                        lock (iLock)
                                        {
                                            iLastRefresh = DateTime.Now;

                                            iFavouritesResult = result;
                                            iFavourites = newDict;
                                            iWatchableFavourites.Update(new Favourites<T>(this));
                                        }
                                    }
                                });
                            });
                        }
                    }, cancelToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).SuppressFinalizerExceptions();
                }
            }
        }

        public IFavourite this[IMediaDatum aMediaDatum]
        {
            get
            {
                lock (iLock)
                {
                    // The key comes from iItemKeyFn; an item with no entry gives null.
                    return iFavourites.ContainsKey(iItemKeyFn(aMediaDatum)) ? iFavourites[iItemKeyFn(aMediaDatum)] : null;
                }
            }
        }

        private IFavourite GetOrCreateFavourite(IMediaDatum aMediaDatum)
        {
            lock (iLock)
            {
                var favourite = this[aMediaDatum];
                // A created favourite is returned without being stored. It appears in the
                // dictionary only after a later refresh reads it from a snapshot.
                return favourite != null ? favourite : iFactory.Create(aMediaDatum);
            }
        }

        private Task ReadSnapshot(ISnapshot<T> aSnapshot, IDictionary<string, IFavourite> aFavourites, CancellationToken aToken)
        {
            return Task.Factory.StartNew(() =>
            {
                var waitHandle = new ManualResetEvent(false);
                IEnumerable<T> result = null;

                // Asks for the whole snapshot, from index 0 up to Total, and fills the caller's
                // dictionary keyed by each favourite's Id; Dictionary.Add throws on a duplicate
                // Id.
                aSnapshot.Read(0, aSnapshot.Total, aToken, fragment =>
                {
                    foreach (var data in fragment.Data)
                    {
                        var favourite = iFactory.Create(data);
                        aFavourites.Add(favourite.Id, favourite);
                    }
                    waitHandle.Set();
                },
                exception =>
                {
                    // The error callback marks a failure by setting result, which the check below
                    // turns into an exception.
                    iLog.Write("Snapshot<{0}> read error: {1})", typeof(T), exception);
                    result = new List<T>();
                    waitHandle.Set();
                },
                () =>
                {
                    // When the snapshot reports that it was modified, a new forced refresh is
                    // started.
                    Refresh(true);
                    waitHandle.Set();
                });

                // Waits for the first callback to signal, or for cancellation.
                WaitHandle.WaitAny(new WaitHandle[] { waitHandle, aToken.WaitHandle });

                if (result != null)
                {
                    // Throwing faults the task, so Refresh's continuation sees an exception and
                    // keeps the current favourites.
                    throw new InvalidOperationException("Snapshot read failed");
                }

                return result;
            }, aToken);
        }

        public void Dispose()
        {
            lock (iLock)
            {
                // Must be called on the watchable thread.
                iWatchableThread.Assert();

                // Stops the refresh that follows a toggle from running after disposal.
                iDisposed = true;

                if (iCancellationTokenSourceRefresh != null)
                {
                    // Cancelling makes any pending publish skip, since the publish checks this
                    // token first.
                    iCancellationTokenSourceRefresh.Cancel();
                    iCancellationTokenSourceRefresh = null;
                }

                iWatchableFavourites.Dispose();
            }
        }
    }
}

/*
 * Exposes an authenticated TuneIn client as a media endpoint. The constructor creates one
 * cancellation source, a favourites manager that uses its token, and a datum factory that reports
 * presets to that manager; each session shares the client, token and factory. Account properties
 * and verification pass to the client. Folder and favourite calls pass to the favourites manager,
 * and EventFavouritesChanged is raised after adds and toggles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.TuneIn.MediaEndpoint
{
    /// <summary>
    /// TuneIn as a media endpoint: browsed from its home and searched by station, show or artist.
    /// Favourites are presets, which need the account password (see Verify and Password).
    /// </summary>
    internal class TuneInMediaEndpoint : ITuneInEndpoint, IMediaEndpointFavourites
    {
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly TuneInClient iClient;
        private readonly TuneInFavouritesManager iFavouritesManager;
        private readonly TuneInMediaDatumFactory iFactory;
        private readonly CancellationTokenSource iCancellationTokenSource;

        public TuneInMediaEndpoint(ITagManager aTagManager, IWatchableThread aWatchableThread, TuneInClient aClient)
        {
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iClient = aClient;
            iCancellationTokenSource = new CancellationTokenSource();
            // The manager must exist before the factory, because the factory records preset flags
            // into it while it builds items.
            iFavouritesManager = new TuneInFavouritesManager(aWatchableThread, aTagManager, aClient, iCancellationTokenSource.Token);
            iFactory = new TuneInMediaDatumFactory(aTagManager, iFavouritesManager);
        }

        public string Id
        {
            get { return TuneInClient.kTuneInCodec; }
        }

        public string Name
        {
            get { return "TuneIn"; }
        }

        public string ManufacturerName
        {
            get { return "TuneIn"; }
        }

        public IDevice Device
        {
            get { return null; }
        }

        public bool SupportsList()
        {
            // Listing is not offered, though search is.
            return false;
        }

        public bool SupportsSearch()
        {
            return true;
        }

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback)
        {
            // The session is built on the calling thread; aCallback always runs later, on the
            // watchable thread.
            var session = new TuneInMediaEndpointSession(iTagManager, iWatchableThread, iClient, iCancellationTokenSource.Token, iFactory);
            iWatchableThread.Schedule(() => aCallback(session));
        }

        public bool IsAuthenticated
        {
            get { return iClient.IsAuthenticated; }
        }

        public string Username
        {
            get { return iClient.Username; }
            set { iClient.Username = value; }
        }

        public string Password
        {
            set { iClient.Password = value; }
        }

        /// <summary>
        /// True when the service accepts the password for the current username; a failed request
        /// counts as a refusal.
        /// </summary>
        public bool Verify(string aPassword)
        {
            try
            {
                // Result blocks the calling thread until the request ends. It wraps any failure,
                // including cancellation, in an AggregateException, which is turned into false
                // here.
                return iClient.VerifyCredentials(aPassword).Result;
            }
            catch (AggregateException)
            {
                return false;
            }
        }

        /// <summary>
        /// The station's schedule as display text, one line per programme.
        /// </summary>
        public Task<string> GetRadioSchedule(string aId)
        {
            var token = iCancellationTokenSource.Token;
            // The continuation uses NotOnCanceled with the endpoint token. If the request is
            // cancelled or the endpoint is disposed first, the continuation is cancelled and
            // Unwrap yields a cancelled task. If the request faulted, t.Result throws here and the
            // returned task faults.
            return iClient.GetRadioSchedule(aId, token).ContinueWith(t =>
            {
                var completion = new TaskCompletionSource<string>();
                var snapshot = t.Result;
                // The whole snapshot is read, from 0 to Total. The Try methods keep only the first
                // outcome, so any later fragment, error or cancel changes nothing.
                snapshot.Read(0, snapshot.Total, token,
                    aFragment => completion.TrySetResult(string.Concat(aFragment.Data.Select(s => s.Convert()))),
                    aException => completion.TrySetException(aException),
                    () => completion.TrySetCanceled());
                return completion.Task;
            }, token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).Unwrap();
        }

        #region IFolderProvider

        public IWatchable<IEnumerable<IFolder>> WatchableFolders
        {
            get { return iFavouritesManager.WatchableFolders; }
        }

        public void Update()
        {
            iFavouritesManager.Update();
        }

        public void AddTo(string aFolderId, IMediaDatum aDatum)
        {
            iFavouritesManager.AddTo(aFolderId, aDatum);
            // The event is raised synchronously on the caller's thread. ToggleFavourited, by
            // contrast, raises it later on the watchable thread.
            RaiseFavouritesChanged();
        }

        #endregion

        #region IMediaEndpointFavourites

        public event EventHandler EventFavouritesChanged;

        public void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback)
        {
            // After the request ends, whether or not it succeeded, the event and then aCallback
            // run on the watchable thread.
            iFavouritesManager.ToggleFavourited(aMediaDatum, aState).ContinueWith(t => iWatchableThread.Schedule(() =>
            {
                RaiseFavouritesChanged();
                aCallback();
            }));
        }

        public bool IsFavourited(IMediaDatum aMediaDatum)
        {
            return iFavouritesManager.IsFavourited(aMediaDatum);
        }

        public bool CanFavourite(IMediaDatum aMediaDatum)
        {
            return iFavouritesManager.CanFavourite(aMediaDatum);
        }

        #endregion

        private void RaiseFavouritesChanged()
        {
            // Copying the delegate first avoids a NullReferenceException if the last handler is
            // removed between the check and the call.
            var handler = EventFavouritesChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            // Cancelling first lets pending session and preset requests see the cancellation
            // before the manager and client are disposed.
            iCancellationTokenSource.Cancel();
            iFavouritesManager.Dispose();
            iClient.Dispose();
        }
    }
}

/*
 * Presents a logged-in Tidal client to the app. The constructor builds one browse-tree support,
 * shared by the datum factory and the favourites manager. Every session gets the same client,
 * factory, favourites manager and cancellation token, and favourite queries and toggles go to the
 * favourites manager. Changes to any of the four favourites sets raise EventFavouritesChanged
 * through one aggregate binding, and Dispose tears everything down, ending with the client.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using ohLog;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Tidal as a media endpoint. Sessions and favourite callbacks are handed over on the
    /// watchable thread; it is built and disposed there.
    /// </summary>
    internal class TidalMediaEndpoint : IStreamingServiceMediaEndpoint, IMediaEndpointFavourites
    {
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly ILocalisation iLocalisation;
        private readonly ILog iLog;
        private readonly TidalClient iClient;
        private readonly TidalMediaDatumFactory iFactory;
        private readonly TidalFavouritesManager iFavouritesManager;
        private readonly AggregateBinding<IFavourites> iFavouritesBinding;
        /// <summary>
        /// One token serves the endpoint's whole lifetime: every session receives it, and Dispose
        /// cancels it.
        /// </summary>
        private readonly CancellationTokenSource iCancellationTokenSource;

        public TidalMediaEndpoint(ITagManager aTagManager, IWatchableThread aWatchableThread, ILocalisation aLocalisation, ILog aLog, TidalClient aClient)
        {
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iLocalisation = aLocalisation;
            iLog = aLog;
            iClient = aClient;
            iCancellationTokenSource = new CancellationTokenSource();

            // The factory and the favourites manager both receive this same support instance.
            var support = new BrowseTreeSupport(TidalClient.kTidalCodec, aTagManager);
            iFactory = new TidalMediaDatumFactory(aTagManager, support);
            iFavouritesManager = new TidalFavouritesManager(aWatchableThread, aClient, aLog, support, aTagManager);

            // Any refreshed set of favourites is announced to the app.
            iFavouritesBinding = new AggregateBinding<IFavourites>(
                new[] { iFavouritesManager.Albums, iFavouritesManager.Artists, iFavouritesManager.Playlists, iFavouritesManager.Tracks },
                () =>
                {
                    // Copying the delegate first means that a handler removed on another thread
                    // between the null check and the call cannot cause a NullReferenceException.
                    var handler = EventFavouritesChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                });
        }

        public string Id
        {
            get { return TidalClient.kTidalCodec; }
        }

        public string Name
        {
            get { return "Tidal"; }
        }

        public string ManufacturerName
        {
            get { return "Tidal"; }
        }

        public IDevice Device
        {
            get { return null; }
        }

        public bool SupportsList()
        {
            return true;
        }

        public bool SupportsSearch()
        {
            return true;
        }

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback)
        {
            // The session is built at once on the calling thread, but aCallback always runs later
            // on the watchable thread, never inside this call.
            var session = new TidalMediaEndpointSession(iTagManager, iWatchableThread, iClient, iLocalisation, iCancellationTokenSource.Token, iFavouritesManager, iLog, iFactory);
            iWatchableThread.Schedule(() => aCallback(session));
        }

        public event EventHandler EventFavouritesChanged;

        public void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback)
        {
            // The continuation runs whether the toggle succeeded, faulted or was cancelled, so
            // aCallback is always scheduled. It receives no outcome; IsFavourited gives the state
            // afterwards.
            iFavouritesManager.ToggleFavourited(aMediaDatum, aState).ContinueWith(t => iWatchableThread.Schedule(aCallback));
        }

        public bool IsFavourited(IMediaDatum aMediaDatum)
        {
            return iFavouritesManager.Contains(aMediaDatum);
        }

        public bool CanFavourite(IMediaDatum aMediaDatum)
        {
            return iFavouritesManager.CanFavourite(aMediaDatum);
        }

        public void Dispose()
        {
            // The binding is disposed first so that no favourites event is raised during teardown.
            // The token is then cancelled before the manager and the client that sessions use are
            // disposed.
            iFavouritesBinding.Dispose();
            iCancellationTokenSource.Cancel();
            iFavouritesManager.Dispose();
            iClient.Dispose();
        }
    }
}

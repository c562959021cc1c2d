/*
 * Tracks which TuneIn items are presets and changes them. A local set of guide ids is filled
 * through SetFavourited by the datum factory as items are built, and is updated after each add or
 * remove request that does not fault. IsFavourited reads that set without making any request.
 * Folder listing, updating and adding are delegated to a FolderProvider, which Dispose releases.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.TuneIn.MediaEndpoint
{
    /// <summary>
    /// TuneIn favourites are the account's presets. Which stations and shows are presets is learnt
    /// from the items browsed (their is_preset flag) and from the changes made here.
    /// </summary>
    internal class TuneInFavouritesManager : ITuneInFavouritesManager
    {
        private readonly ITagManager iTagManager;
        private readonly TuneInClient iClient;
        private readonly FolderProvider iFolderProvider;
        /// <summary>
        /// These are the guide ids known to be presets. The set is reached both from request
        /// continuations and from item building, so every access takes a lock on it.
        /// </summary>
        private readonly HashSet<string> iPresets;
        private readonly CancellationToken iCancellationToken;

        public TuneInFavouritesManager(IWatchableThread aWatchableThread, ITagManager aTagManager, TuneInClient aClient, CancellationToken aCancellationToken)
        {
            iCancellationToken = aCancellationToken;
            iTagManager = aTagManager;
            iClient = aClient;
            iFolderProvider = new FolderProvider(aWatchableThread, aTagManager, aClient);
            iPresets = new HashSet<string>();
        }

        public IWatchable<IEnumerable<IFolder>> WatchableFolders
        {
            get { return iFolderProvider.WatchableFolders; }
        }

        public void Update()
        {
            iFolderProvider.Update();
        }

        public void AddTo(string aFolderId, IMediaDatum aDatum)
        {
            iFolderProvider.AddTo(aFolderId, aDatum);
            // The item is marked favourited as soon as the folder provider's AddTo returns,
            // without checking its outcome.
            SetFavourited(GuideId(aDatum), true);
        }

        /// <summary>
        /// Stations and shows of this service can be favourited.
        /// </summary>
        public bool CanFavourite(IMediaDatum aDatum)
        {
            var id = GuideId(aDatum);
            // The datum id must begin with the TuneIn codec, and the guide id must name a station
            // or show. A datum with no Image.Type tag can never be favourited.
            return aDatum.Id != null && aDatum.Id.StartsWith(TuneInClient.kTuneInCodec) && id != null && (id.IsStation() || id.IsShow());
        }

        public bool IsFavourited(IMediaDatum aMediaDatum)
        {
            var id = GuideId(aMediaDatum);
            lock (iPresets)
            {
                return id != null && iPresets.Contains(id);
            }
        }

        public Task ToggleFavourited(IMediaDatum aMediaDatum, bool aState)
        {
            var id = GuideId(aMediaDatum);
            // Requests use the endpoint's token, so disposing the endpoint cancels any that are
            // still pending.
            var task = aState ? iClient.AddUserPreset(id, iCancellationToken) : iClient.RemoveUserPreset(id, iCancellationToken);
            return task.ContinueWith(t =>
            {
                // A faulted request leaves the set unchanged; any other completion records aState
                // as the new state.
                if (!t.IsFaulted)
                {
                    SetFavourited(id, aState);
                }
            });
        }

        internal void SetFavourited(string aId, bool aState)
        {
            lock (iPresets)
            {
                if (aState)
                {
                    iPresets.Add(aId);
                }
                else
                {
                    iPresets.Remove(aId);
                }
            }
        }

        /// <summary>
        /// The guide id is the Image.Type tag that TuneInMediaDatumFactory writes; this returns
        /// null when the datum lacks that tag.
        /// </summary>
        private string GuideId(IMediaDatum aDatum)
        {
            var type = aDatum[iTagManager.Image.Type];
            return type != null ? type.Value : null;
        }

        public void Dispose()
        {
            iFolderProvider.Dispose();
        }
    }
}

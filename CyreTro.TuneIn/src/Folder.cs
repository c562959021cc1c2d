/*
 * Maps TuneIn folder JSON onto Folder objects and publishes the user's folder list through a
 * watchable. FolderProvider starts the watchable with an empty list. Update fetches the folders
 * from TuneInClient and pushes each fragment it reads into both iLocalFolders and the watchable.
 * AddTo adds a preset to a folder on the watchable thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

using RestSharp.Deserializers;

namespace CyreTro.TuneIn
{
    /*
     * Folder object for serialization
     */
    class Folder : IFolder, IDeserializable<TuneInClient>
    {
        public Folder()
        {
        }

        /// <summary>
        /// DeserializeAs maps the JSON keys text, url, guide_id and is_default onto these
        /// properties.
        /// </summary>
        [DeserializeAs(Name = "text")]
        public string Name { get; set; }
        [DeserializeAs(Name = "url")]
        public string Link { get; set; }
        [DeserializeAs(Name = "guide_id")]
        public string Id { get; set; }
        [DeserializeAs(Name = "is_default")]
        public bool isDefault { get; set; }

        #region IDeserializable
        public TuneInClient Client { get; set; }
        public string ETag { get; set; }

        public void Deserialize(TuneInClient aClient, string aETag)
        {
            Client = aClient;
            ETag = aETag;
        }
        #endregion

        public override string ToString()
        {
            return string.Format("Folder ({0} | {1})", Name, Id);
        }
    }

    public class FolderProvider : IFolderProvider, IDisposable
    {
        private readonly IWatchableThread iWatchableThread;

        private readonly TuneInClient iClient;

        private readonly ITagManager iTagManager;

        private Watchable<IEnumerable<IFolder>> iWatchableFolders;


        public FolderProvider(IWatchableThread aWatchableThread, ITagManager aTagManager, TuneInClient aClient)
        {
            iWatchableThread = aWatchableThread;
            iClient = aClient;
            iTagManager = aTagManager;

            iLocalFolders = new List<IFolder>(); // init to some empty list

            // Seeding with the empty list means watchers see no folders until Update delivers
            // data.
            iWatchableFolders = new Watchable<IEnumerable<IFolder>>(iWatchableThread, "TuneIn.WatchableFolders", iLocalFolders);
        }

        private IEnumerable<IFolder> iLocalFolders;

        public IWatchable<IEnumerable<IFolder>> WatchableFolders
        {
            get { return iWatchableFolders; }
        }

        public void Update()
        {
            // For now this reads out all categories, this is async
            Task<ISnapshot<IFolder>> lTask = iClient.UserFolders(iClient.CancellationToken);
            // Result blocks the caller until the folder request finishes, and rethrows any failure
            // wrapped in AggregateException.
            ISnapshot<IFolder> lSs = lTask.Result;
            // Reads from index 0 for Total items. If several fragments arrive, each one replaces
            // the previous list, so the last fragment read is what remains.
            lSs.Read(0, lSs.Total, iClient.CancellationToken, 
                lFragment => { 
                    iLocalFolders = lFragment.Data;
                    iWatchableFolders.Update(lFragment.Data);
                }, null, null);
        }

        public void AddTo(string aFolderId, IMediaDatum aMediaDatum)
        {
            iWatchableThread.Schedule(() =>
            {
                // Sends the value stored under the tag manager's Image tag type as the preset to
                // add to aFolderId.
                Task<bool> lTask = iClient.AddUserPreset(aFolderId, aMediaDatum[iTagManager.Image.Type].Value, iClient.CancellationToken);

                // Waiting here blocks the watchable thread until the preset request completes.
                lTask.Wait();
            });
        }

        public void Dispose()
        {
            iWatchableFolders.Dispose();
        }
    }
}

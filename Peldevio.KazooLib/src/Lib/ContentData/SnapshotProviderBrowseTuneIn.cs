/*
 * Browses an item and also inspects the first result's image type to switch the view between
 * list-only and image layouts through the supplied action. Bind starts the browse; on completion
 * it reads the first item when any exist, then passes the session's Snapshot to the callback.
 * Unbind does nothing.
 */
namespace Peldevio.KazooLib.Lib.ContentData {
    using System;
    using System.Linq;

    using CyreTro.Os.App;

    using Peldevio.KazooLib.Views.ContentView;

    public class SnapshotProviderBrowseTuneIn : ISnapshotProvider<IMediaDatum>
    {
        private IMediaEndpointSession iSession;
        private IMediaDatum iMediaDatum;
        private ITagManager iTagManager;
        private Action<Boolean> iIsListOnlyViewAction;

        public SnapshotProviderBrowseTuneIn(ITagManager aTagManager, IMediaEndpointSession aSession, IMediaDatum aDatum, Action<Boolean> aIsListOnlyViewAction) {
            iTagManager = aTagManager;
            iSession = aSession;
            iMediaDatum = aDatum;
            iIsListOnlyViewAction = aIsListOnlyViewAction;
        }

        /// <summary>
        /// Write-only; every assignment is forwarded unchanged to the action given to the
        /// constructor.
        /// </summary>
        public Boolean ListViewOnly
        {
            set
            {
                iIsListOnlyViewAction(value);
            }
        }

        public void Bind(Action<IWatchableSnapshot<IMediaDatum>> aCallback) {
            iSession.Browse(iMediaDatum, delegate {

                // image charecters of the first element
                if(iSession.Snapshot.Total > 0) {
                    // check the first elements image string ('t' for tile, others for thumbnails), and enable listview if no image or thumbnails
                    iSession.Snapshot.Read<IMediaDatum>(0, 1, delegate(IWatchableFragment<IMediaDatum> aFragment) {
                        // Single throws unless the one-item read returned exactly one element.
                        IMediaDatum child = aFragment.Data.Single();
                        if (child[iTagManager.Image.Type] != null) {
                            // Image types starting with s, p or u turn list-only off; any other
                            // value, or a missing image tag, turns it on.
                            if (child[iTagManager.Image.Type].Value.StartsWith("s") ||
                                child[iTagManager.Image.Type].Value.StartsWith("p") || 
                                child[iTagManager.Image.Type].Value.StartsWith("u")) {
                                ListViewOnly = false;
                            }
                            else {
                                ListViewOnly = true;
                            }
                        }
                        else {
                            ListViewOnly = true;
                        }
                    });
                }
       
                // Runs whether or not the snapshot is empty and is not made to wait for the
                // first-item read; for an empty result ListViewOnly is never set.
                aCallback(iSession.Snapshot);
            });
        }

        public void Unbind() {
        }
    }
}

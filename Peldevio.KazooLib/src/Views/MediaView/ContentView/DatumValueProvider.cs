/*
 * Serves pages of a snapshot to a dynamic list: LoadRange turns the snapshot's callback-based Read
 * into a Task, and ReadInProgress tells the owning view whether a read is still pending.
 */
namespace Peldevio.KazooLib.Views.MediaView.ContentView {
    using System.Threading;
    using System.Linq;
    using System.Threading.Tasks;

    using CyreTro.Os.App;
    using CyreTro.Org;

    public class DatumValueProvider : IDynamicListValueProvider<IMediaDatum> {
        private IWatchableSnapshot<IMediaDatum> iSnapshot;
        public TabHandlers iHandlers;
        private bool iReadInProgress;

        public DatumValueProvider(IWatchableSnapshot<IMediaDatum> aSnapshot, TabHandlers aHandlers) {
            iSnapshot = aSnapshot;
            iHandlers = aHandlers;
        }

        public IWatchableSnapshot<IMediaDatum> Snapshot {
            get {
                return iSnapshot;
            }

            // Replaced when the view rebinds to a new snapshot; later LoadRange calls read from
            // the new one.
            set {
                iSnapshot = value;
            }
        }

        public bool ReadInProgress {
            get {
                return iReadInProgress;
            }
        }

        public Task<LoadedRange<IMediaDatum>> LoadRange(IndexRange aRange, CancellationToken aCancelToken)
        {
            var tcs = new TaskCompletionSource<LoadedRange<IMediaDatum>>();

            iReadInProgress = true;
            iSnapshot.Read((uint)aRange.Begin, (uint)aRange.Length, aCancelToken, (IWatchableFragment<IMediaDatum> fragment) =>
            {
                iReadInProgress = false;
                LoadedRange<IMediaDatum> lRange = LoadedRange.Create(aRange, fragment.Data.ToList());
                // The fragment's data is copied into a list and paired with the requested range;
                // for example Begin 20 and Length 10 ask Read for 10 items starting at index 20.
                tcs.SetResult(lRange);    
            });

            return tcs.Task;
        }
    }
}

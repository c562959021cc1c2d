/*
 * Keeps a fixed ring of reusable item controls bound to a window that slides over a longer list,
 * and loads the window's values asynchronously. DynamicListContents owns the controls and the
 * pending load requests, while RingWindow does the index arithmetic: it tracks the whole list, the
 * window, and the part of the window already requested. Scroll moves the window, cancels requests
 * that no longer overlap it and asks for the uncovered gaps. Each load result is scheduled back
 * onto the watchable thread and written into the controls whose ring slots match its indices.
 * InvalidateList resets this state but loads nothing until the next Scroll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace CyreTro.Org {

    internal class DynamicListContents<TControl, TValue> : IDisposable
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly IDynamicListControlProvider<TControl, TValue> iProvider;
        private readonly IDynamicListValueProvider<TValue> iValueProvider;
        private readonly Action<int> iShowItem;

        /// <summary>
        /// Maps absolute list indices to slots in iControls and decides which ranges still need
        /// loading.
        /// </summary>
        private readonly RingWindow iRingWindow;
        /// <summary>
        /// One control per window position. As the window moves, slot i is reused for items i, i +
        /// W, i + 2W and so on, where W is the window size.
        /// </summary>
        private readonly TControl[] iControls;

        /// <summary>
        /// Pending loads. A result is applied only while its request is still in this set, so
        /// removing a request here discards whatever it later returns.
        /// </summary>
        private readonly HashSet<OutstandingRequest> iRequests;

        /// <summary>
        /// Set by Dispose so that results already scheduled are ignored afterwards.
        /// </summary>
        private bool iDisposed = false;

        public DynamicListContents(IWatchableThread aWatchableThread, int aWindowSize, int aTotalSize,
            IDynamicListControlProvider<TControl, TValue> aProvider, IDynamicListValueProvider<TValue> aValueProvider,
            Action<int, IControl> aAddControl, Action<int> aShowItem)
        {
            iControls = new TControl[aWindowSize];
            iWatchableThread = aWatchableThread;
            iProvider = aProvider;
            iValueProvider = aValueProvider;
            iShowItem = aShowItem;

            iRingWindow = new RingWindow(aWindowSize, aTotalSize);
            iRequests = new HashSet<OutstandingRequest>();

            // Creates one blank control per slot and hands its root control to aAddControl with
            // the slot number. The window starts at [0, aWindowSize) with nothing requested, so no
            // values load until Scroll is called.
            for(int i = 0; i != aWindowSize; ++i) {
                var control = iProvider.CreateBlankItem(i);
                aAddControl(i, iProvider.GetRootControl(control));
                iControls[i] = control;
            }
        }

        private class OutstandingRequest
        {
            public CancellationTokenSource CancelSource { get; set; }
            public IndexRange RequestedRange { get; set; }
        }

        private void UpdateRange(LoadedRange<TValue> aLoadedRange, OutstandingRequest aRequest)
        {
            if (iDisposed) return;

            // Removal fails when the request was cancelled or invalidated in the meantime, and its
            // stale data is then dropped.
            if (!iRequests.Remove(aRequest)) return;

            var intersect = aLoadedRange.Range.Intersect(iRingWindow.WindowRange);


            // The window may have moved entirely past the loaded range since the request was made.
            if (intersect.Length == 0) return;

            // Unavailable values are asked for again, but only for the part that is still visible.
            if (aLoadedRange.Unavailable)
            {
                RequestRange(intersect);
                return;
            }

            // Example: loaded [5,15) with window [10,20) gives intersect [10,15). This skips 10 -
            // 5 = 5 values, takes 5, and writes items 10 to 14.
            var skipped = aLoadedRange.Values.Skip(intersect.Begin - aLoadedRange.Range.Begin);
            var slice = skipped.Take(intersect.Length);

            var item = intersect.Begin;
            
            foreach (var newData in slice) {

                // The slot is the item index modulo the window length, so with a window of 10,
                // item 23 lands in slot 3.
                var ringIndex = iRingWindow.GetRingIndex(item);

                if (ringIndex < 0 || ringIndex > iControls.Length)
                    System.Diagnostics.Debugger.Break();
                if (iDisposed)
                    System.Diagnostics.Debugger.Break();

                iProvider.UpdateItem(iControls[ringIndex], item, newData);
                iShowItem(item);
            
                ++item;
            }
        }

        private void LoadMissingRangesLocked()
        {
            var window = iRingWindow.WindowRange;
            // Cancels and forgets every request whose range no longer overlaps the window, so its
            // continuation never runs.
            iRequests.RemoveWhere(request => {
                if(!window.Overlaps(request.RequestedRange)) {
                    request.CancelSource.Cancel();
                    return true;
                }
                return false;
            });

            // Also records the whole window as requested, so calling again without scrolling
            // returns no ranges.
            var missingRanges = iRingWindow.RequestMissingRanges();
            foreach(var range in missingRanges)
                RequestRange(range);
        }

       private void RequestRange(IndexRange range)
        {
            var cancellationSource = new CancellationTokenSource();
            var request = new OutstandingRequest()
            {
                CancelSource = cancellationSource,
                RequestedRange = range,
            };

            // Registered before LoadRange starts, so the request is already in the set however
            // soon its continuation runs.
            iRequests.Add(request);

            var task = iValueProvider.LoadRange(range, cancellationSource.Token);
            // Runs on the default scheduler. NotOnCanceled together with the request's token means
            // a cancelled request gets no continuation. Both outcomes go back through Schedule, so
            // iRequests and the controls are touched only on the watchable thread.
            task.ContinueWith(t => {
                if (t.IsFaulted) {
                    // A failed load is dropped and the window is marked to be requested again.
                    var exception = t.Exception;
                    iWatchableThread.Schedule(() => {
                        if (iRequests.Remove(request)) iRingWindow.DiscardRequestedRange();
                    });
                    return;
                }
                iWatchableThread.Schedule(() => UpdateRange(t.Result, request));
            }, cancellationSource.Token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public void InvalidateList(int aNewLength)
        {
            // Shrinking the list can also shift the window back; see SetSize.
            iRingWindow.SetSize(aNewLength);
            // An empty requested range makes the next RequestMissingRanges ask for the whole
            // window.
            iRingWindow.DiscardRequestedRange();

            // Cancels every pending load regardless of its range. Nothing is reloaded until Scroll
            // is called; Scroll(0) is enough.
            iRequests.RemoveWhere(request => {
                request.CancelSource.Cancel();
                return true;
            });
        }

        public void Scroll(int aDistance)
        {
            iRingWindow.Scroll(aDistance);
            LoadMissingRangesLocked();
        }

        /// <summary>
        /// Returns the control currently showing aIndex, or false when aIndex lies outside the
        /// window.
        /// </summary>
        public bool TryGetControl(int aIndex, out TControl aControl)
        {
            int index = iRingWindow.GetRingIndex(aIndex);
            if(index == -1) {
                aControl = default(TControl);
                return false;
            }
            else {
                aControl = iControls[index];
                return true;
            }
        }

        public void ScrollToShow(int aStart, int aEnd, int aVelocity)
        {
            // Centres the window on the midpoint of the span, using integer division. Example:
            // window [0,10) has centre 5; span 40 to 50 gives target 45, so Scroll(40) moves the
            // window to [40,50).
            var target = (aStart + aEnd) / 2;
            var start = (iRingWindow.WindowRange.Begin + iRingWindow.WindowRange.End) / 2;
            Scroll(target - start);
        }

        public void Dispose()
        {
            // Destroys every slot's control through the provider before marking the list disposed.
            foreach (var item in iControls)
            {
                iProvider.DestroyItem(item);
            }
            iDisposed = true;
        }
    }

    /// <summary>
    /// Manages two nested ranges when traversing the total range in discrete steps:
    /// a window, the total range clipped to a specified length; and a portion of the
    /// requested range, the portion within all windows visited so far.
    /// </summary>
    internal class RingWindow
    {
        /// <summary>
        /// Always begins at 0, both here and in SetSize.
        /// </summary>
        IndexRange iTotalRange;
        IndexRange iWindowRange;
        /// <summary>
        /// The part of the window already asked for; it always lies inside the window after a
        /// Scroll.
        /// </summary>
        IndexRange iRequestedRange;

        public RingWindow(int aWindowSize, int aTotalSize)
        {
            iTotalRange = new IndexRange(0, aTotalSize);
            iWindowRange = new IndexRange(0, aWindowSize);
            iRequestedRange = new IndexRange(0, 0);
        }

        public IndexRange TotalRange { get { return iTotalRange; } }
        public IndexRange RequestedRange { get { return iRequestedRange; } }
        public IndexRange WindowRange { get { return iWindowRange; } }

        /// <summary>
        /// Get the position in the ring buffer corresponding to an absolute index.
        /// If the index is not within the window, return -1.
        /// </summary>
        public int GetRingIndex(int aIndex)
        {
            if (!iWindowRange.IncludesIndex(aIndex))
            {
                return -1;
            }
            
            // indices within the window map onto the ring using simple modular arithmetic
            return (aIndex - iTotalRange.Begin) % iWindowRange.Length;
        }

        /// <summary>
        /// Scroll the window a minimal amount so that it includes a particular index.
        /// </summary>
        public void ScrollToInclude(int aIndex)
        {
            // Example: with window [10,20), index 25 scrolls by 6 to [16,26), and index 5 scrolls
            // by -5 to [5,15).
            if (aIndex < iWindowRange.Begin)
            {
                Scroll(aIndex - iWindowRange.Begin);
            }
            if (aIndex >= iWindowRange.End)
            {
                Scroll(aIndex - iWindowRange.End + 1);
            }
        }

        /// <summary>
        /// Move the window along the total range by a value.
        /// </summary>
        public void Scroll(int aDistance)
        {
            iWindowRange = iWindowRange.Move(aDistance);
            
            // Clamps the moved window into the total range. Example: total [0,100), window
            // [90,100) scrolled by 5 becomes [95,105) and slides back to [90,100). A window at
            // least as long as the total is pinned to the start.
            if ((iWindowRange.Begin < iTotalRange.Begin) || (iWindowRange.Length >= iTotalRange.Length))
            {
                iWindowRange = iWindowRange.SlideToBeginning(iTotalRange.Begin);
            }
            else if (iWindowRange.End > iTotalRange.End)
            {
                iWindowRange = iWindowRange.SlideToEnd(iTotalRange.End);
            }

            // Keeps only the requested part that survived the move, so RequestMissingRanges
            // returns just what the move uncovered.
            iRequestedRange = iRequestedRange
                .Intersect(iWindowRange) // clip stuff outside the window
                .Intersect(iTotalRange);
        }

        public IEnumerable<IndexRange> RequestMissingRanges()
        {
            var rangesThisStep = new List<IndexRange>();

            // Example: requested [0,10) and scroll by 3 leaves requested [3,10) and window [3,13),
            // so only [10,13) is returned.
            if (iRequestedRange.Length == 0)
            {
                rangesThisStep.Add(iWindowRange.Intersect(iTotalRange));
            }
            else
            {
                if (iWindowRange.Begin < iRequestedRange.Begin)
                {
                    rangesThisStep.Add(new IndexRange(iWindowRange.Begin, iRequestedRange.Begin).Intersect(iTotalRange));
                }
                if (iWindowRange.End > iRequestedRange.End)
                {
                    rangesThisStep.Add(new IndexRange(iRequestedRange.End, iWindowRange.End).Intersect(iTotalRange));
                }
            }

            iRequestedRange = iWindowRange;

            return rangesThisStep;
        }

        /// <summary>
        /// Change the size of the ring, retaining the current view where possible.
        /// </summary>
        public void SetSize(int aNewSize)
        {
            // Growing keeps the window in place. Shrinking by d scrolls the window back by d and
            // re-clamps it. Example: total 100 to 80 with window [85,95) moves the window to
            // [65,75).
            if (aNewSize > iTotalRange.Length)
            {
                iTotalRange = new IndexRange(0, aNewSize);
            }
            else if (aNewSize < iTotalRange.Length)
            {
                var difference = iTotalRange.Length - aNewSize;
                iTotalRange = new IndexRange(0, aNewSize);
                Scroll(-difference);
            }
        }

        public void DiscardRequestedRange()
        {
            // A zero-length range, which RequestMissingRanges treats as nothing requested.
            iRequestedRange = new IndexRange(iWindowRange.Begin, iWindowRange.Begin);
        }
    }
}

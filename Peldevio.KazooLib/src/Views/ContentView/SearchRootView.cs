/*
 * Snapshot types for a search root: SearchRootSnapshot reports a Total of 4 and a null Alpha, and
 * every Read ignores its index, count and token and synchronously passes a new SearchRootFragment
 * to the callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views.ContentItemView;
using System.Collections;

namespace Peldevio.KazooLib.Views.ContentView
{
    internal class SnapshotProviderSearchRoot : ISnapshotProvider<IMediaDatum>
    {
        public SnapshotProviderSearchRoot()
        {
        }

        /// <summary>
        /// Bind does nothing, so the callback passed in is never invoked.
        /// </summary>
        public void Bind(Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {

        }

        public void Unbind()
        {

        }
    }


    internal class SearchRootSnapshot : IWatchableSnapshot<IMediaDatum>
    {
        public SearchRootSnapshot()
        {

        }

        public IEnumerable<uint> Alpha
        {
            get
            {
                return null;
            }
        }

        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<IMediaDatum>> aCallback)
        {
            aCallback(new SearchRootFragment());
        }

        public uint Total
        {
            get
            {
                return 4;
            }
        }
    }

    internal partial class SearchRootFragment : IWatchableFragment<IMediaDatum>
    {
        /// <summary>
        /// Takes no arguments; SearchRootSnapshot creates a fresh one on every Read.
        /// </summary>
        public SearchRootFragment()
        {

        }
    }
}

/*
 * Satisfies the snapshot-provider contract with no data: Bind invokes the callback at once,
 * synchronously, with a null snapshot, and Unbind does nothing.
 */
using System;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib.ContentData
{
    public class SnapshotProviderEmpty : Peldevio.KazooLib.Views.ContentView.ISnapshotProvider<IMediaDatum>
    {
        public SnapshotProviderEmpty()
        {
        }

        public void Bind(Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            aCallback(null);
        }

        public void Unbind()
        {
        }
    }
}

/*
 * Supplies preset snapshots only while an enabled flag is true. Bind watches the flag, and each
 * reported value rebuilds the inner snapshot binding when the flag is true or passes null to the
 * callback when it is false. Unbind tears down both bindings.
 */
using System;
using CyreTro.Os.App;
using Peldevio.KazooLib.Views.ContentView;

namespace Peldevio.KazooLib.Lib.ContentData
{
    public class SnapshotProviderPreset : ISnapshotProvider<IMediaPreset>
    {
        private readonly IWatchable<bool> iEnabled;
        private readonly IMediaPresetSnapshotProvider iSnapshotProvider;

        private Binding<bool> iEnabledBinding;
        private Binding<IWatchableSnapshot<IMediaPreset>> iBinding;

        public SnapshotProviderPreset(IWatchable<bool> aEnabled, IMediaPresetSnapshotProvider aSnapshotProvider)
        {
            iEnabled = aEnabled;
            iSnapshotProvider = aSnapshotProvider;
        }

        public void Bind(Action<IWatchableSnapshot<IMediaPreset>> aCallback)
        {
            // Clearing earlier bindings first means Bind can be called again without leaving an
            // old callback attached.
            Unbind();

            iEnabledBinding = new Binding<bool>(iEnabled, delegate (bool enabled)
            {
                // Disposing the previous snapshot binding before acting keeps at most one inner
                // binding alive and stops snapshots from arriving after the flag turns false.
                if (iBinding != null)
                {
                    iBinding.Dispose();
                    iBinding = null;
                }
                if (enabled)
                {
                    iBinding = new Binding<IWatchableSnapshot<IMediaPreset>>(iSnapshotProvider.Snapshot, delegate (IWatchableSnapshot<IMediaPreset> snapshot) { aCallback(snapshot); });
                }
                else
                {
                    aCallback(null);
                }
            });
        }

        public void Unbind()
        {
            if (iEnabledBinding !=null)
            {
                iEnabledBinding.Dispose();
                iEnabledBinding = null;
            }
            if (iBinding != null)
            {
                iBinding.Dispose();
                iBinding = null;
            }
        }
    }
}

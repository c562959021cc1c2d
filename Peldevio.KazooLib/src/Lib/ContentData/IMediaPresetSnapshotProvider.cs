/*
 * Exposes media presets as a watchable snapshot, so consumers can observe the current set of
 * presets.
 */
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib.ContentData
{
    public interface IMediaPresetSnapshotProvider
    {
        IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }
    }
}

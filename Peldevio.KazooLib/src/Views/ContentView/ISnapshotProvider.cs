/*
 * Lets a caller bind a callback that receives watchable snapshots of T, and unbind it again.
 */
namespace Peldevio.KazooLib.Views.ContentView
{
    public interface ISnapshotProvider<T>
    {
        void Bind(System.Action<CyreTro.Os.App.IWatchableSnapshot<T>> aCallback);

        void Unbind();
    }
}

/*
 * A media view's title, datum, snapshot provider, settable root flag and settable scroll position.
 */
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public interface IMediaView
    {
        string Title { get; }
        bool IsRoot { get; set; }
        IMediaDatum Datum { get; }

        Peldevio.KazooLib.Views.ContentView.ISnapshotProvider<IMediaDatum> SnapshotProvider { get; }

        int ScrollPosition { get; set; }
    }
}

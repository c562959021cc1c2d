/*
 * Integer layout sizes for playlist rows, the last-track gap, the drag threshold and the scroller
 * header.
 */
namespace Peldevio.KazooLib.Lib
{
    public interface IPlaylistSizes
    {
        int PlaylistAlbumHeight { get; }
        int PlaylistTrackHeight { get; }
        int PlaylistLastTrackGap { get; }
        int PlaylistDragThreshold { get; }
        int PlaylistScrollerHeader { get; }
    }
}

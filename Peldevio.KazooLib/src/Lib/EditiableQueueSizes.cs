/*
 * Fixed playlist sizes that match the editable playlist values, except that the scroller header is
 * zero.
 */
namespace Peldevio.KazooLib.Lib
{
	public class EditiableQueueSizes : IPlaylistSizes
	{
		public int PlaylistAlbumHeight
		{
			get { return 76; }
		}

		public int PlaylistTrackHeight
		{
			get { return 46; }
		}

		public int PlaylistLastTrackGap
		{
			get { return 15; }
		}

		public int PlaylistDragThreshold
		{
			get { return 20; }
		}

		public int PlaylistScrollerHeader
		{
			get { return 0; }
		}
	}
}

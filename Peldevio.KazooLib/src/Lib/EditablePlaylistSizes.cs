/*
 * Fixed sizes for an editable playlist layout: album and track row heights, the gap after the last
 * track, a drag threshold and a 180-unit scroller header.
 */
using Peldevio.KazooLib.Providers;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
	public class EditablePlaylistSizes : IPlaylistSizes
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
			get { return 180; }
		}
	}
}

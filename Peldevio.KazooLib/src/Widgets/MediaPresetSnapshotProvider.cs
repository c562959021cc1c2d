/*
 * Two providers expose the music room watcher's snapshot through a property assigned after
 * construction. The plain provider returns the watcher's Snapshot, and the writer variant returns
 * its SnapshotWriter. Reading either Snapshot property before the watcher has been set trips the
 * assertion.
 */
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib.ContentData;

namespace Peldevio.KazooLib.Widgets
{
    public class MediaPresetSnapshotProvider : IMediaPresetSnapshotProvider
    {
        private StandardRoomWatcherMusic iStandardRoomWatcherMusic;

        public StandardRoomWatcherMusic StandardRoomWatcherMusic
        {
            get { return iStandardRoomWatcherMusic; }
            set { iStandardRoomWatcherMusic = value; }
        }

        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot
        {
            get
            {
                // Guards the dereference below; the watcher must be set first.
                Do.Assert(iStandardRoomWatcherMusic != null, "MediaPresetSnapshotProvider: Music Watcher is null");
                return iStandardRoomWatcherMusic.Snapshot;
            }
        }
    }

    public class MediaPresetSnapshotProviderWriter : IMediaPresetSnapshotProvider
    {
        private StandardRoomWatcherMusic iStandardRoomWatcherMusic;
        public StandardRoomWatcherMusic StandardRoomWatcherMusic
        {
            get { return iStandardRoomWatcherMusic; }
            set { iStandardRoomWatcherMusic = value; }
        }

        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot
        {
            get
            {
                Do.Assert(iStandardRoomWatcherMusic != null, "MediaPresetSnapshotProvider: Music Watcher is null");
                // Returns the writer-side watchable instead of the read snapshot.
                return iStandardRoomWatcherMusic.SnapshotWriter;
            }
        }
    }
}

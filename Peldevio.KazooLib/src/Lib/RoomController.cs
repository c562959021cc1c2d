/*
 * Gathers everything a client needs to drive one room. It creates per-source watchers (music,
 * radio, external inputs, senders, disc), the room's controller and info objects, a time
 * controller, and a playlist writer that works from the music watcher. Every part is created in
 * the constructor and exposed unchanged through read-only properties. Dispose tears them down in a
 * fixed order. A shared empty controller stands in where no room exists.
 */
using CyreTro.Os.App;
using ohLog;

namespace Peldevio.KazooLib.Lib
{
    public class RoomController : IRoomController
    {
        private readonly DisposeHandler iDisposeHandler;
        private readonly IStandardRoom iStandardRoom;
        private readonly string iName;
        private readonly StandardRoomWatcherMusic iStandardRoomWatcherMusic;
        private readonly StandardRoomWatcherRadio iStandardRoomWatcherRadio;
        private readonly StandardRoomWatcherExternal iStandardRoomWatcherExternal;
        private readonly StandardRoomWatcherSenders iStandardRoomWatcherSenders;
        private readonly StandardRoomWatcherDisc iStandardRoomWatcherDisc;
        private readonly IStandardRoomController iStandardRoomController;
        private IStandardRoomTime iStandardRoomTime;
        private readonly IStandardRoomInfo iStandardRoomInfo;
        private readonly IStandardPlaylistWriter iStandardPlaylistWriter;
        /// <summary>
        /// One EmptyRoomController instance is created per process and shared by every caller of
        /// Empty.
        /// </summary>
        private static IRoomController kRoomEmpty = new EmptyRoomController();

        public RoomController(IStandardHouse aHouse, IStandardRoom aStandardRoom, ILog aLog)
        {
            iDisposeHandler = new DisposeHandler();
            iStandardRoom = aStandardRoom;
            iName = aStandardRoom.Name;
            iStandardRoomWatcherMusic = new StandardRoomWatcherMusic(aStandardRoom, aLog);
            iStandardRoomWatcherRadio = new StandardRoomWatcherRadio(aStandardRoom, aLog);
            // The field is typed as the base watcher, but the instance is the variant that also
            // covers disc, net-aux and UPnP AV sources.
            iStandardRoomWatcherExternal = new StandardRoomWatcherExternalWithDiscNetAuxAndUpnpAv(aStandardRoom, aLog);
            iStandardRoomWatcherSenders = new StandardRoomWatcherSenders(aHouse, aStandardRoom, aLog);
            iStandardRoomWatcherDisc = new StandardRoomWatcherDisc(aStandardRoom, aLog);
            iStandardRoomController = aStandardRoom.CreateController();
            iStandardRoomInfo = aStandardRoom.CreateInfoController();
            // The playlist writer is built on the music watcher and the network's tag manager, so
            // it depends on that watcher staying alive.
            iStandardPlaylistWriter = new StandardPlaylistWriter(aStandardRoom.Network, aStandardRoom.Network.TagManager, iStandardRoomWatcherMusic);
            BindTime();
        }

        public static IRoomController Empty { get { return kRoomEmpty; } }

        /// <summary>
        /// Disposes any existing time controller before creating a new one, so calling this again
        /// never leaves two time controllers live.
        /// </summary>
        private void BindTime()
        {
            UnbindTime();

            iStandardRoomTime = iStandardRoom.CreateTimeController();
        }

        private void UnbindTime()
        {
            if (iStandardRoomTime != null)
            {
                iStandardRoomTime.Dispose();
                iStandardRoomTime = null;
            }
        }

        public string Name { get { return iName; } }

        public IStandardRoom StandardRoom { get { return iStandardRoom; } }

        public StandardRoomWatcherMusic Music { get { return iStandardRoomWatcherMusic; } }

        public StandardRoomWatcherRadio Radio { get { return iStandardRoomWatcherRadio; } }

        public StandardRoomWatcherExternal External { get { return iStandardRoomWatcherExternal; } }

        public StandardRoomWatcherSenders Senders { get { return iStandardRoomWatcherSenders; } }

        public StandardRoomWatcherDisc Disc { get { return iStandardRoomWatcherDisc; } }

        public IStandardRoomTime Time { get { return iStandardRoomTime; } }

        public IStandardRoomInfo Info { get { return iStandardRoomInfo; } }

        public IStandardRoomController Controller { get { return iStandardRoomController; } }

        public IStandardPlaylistWriter Playlist { get { return iStandardPlaylistWriter; } }

        /// <summary>
        /// The time and info controllers and the playlist writer are released before the music
        /// watcher they may rely on. The room controller is released last.
        /// </summary>
        public void Dispose()
        {
            iDisposeHandler.Dispose();
            UnbindTime();
            iStandardRoomInfo.Dispose();
            iStandardPlaylistWriter.Dispose();
            iStandardRoomWatcherMusic.Dispose();
            iStandardRoomWatcherRadio.Dispose();
            iStandardRoomWatcherExternal.Dispose();
            iStandardRoomWatcherSenders.Dispose();
            iStandardRoomWatcherDisc.Dispose();
            iStandardRoomController.Dispose();
        }
    }
}

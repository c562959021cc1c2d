/*
 * Gathers what a caller needs to work with one room: its name, the room object, a watcher per
 * source, time, info, the playlist writer and the room controller.
 */
using System;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    /// <summary>
    /// Extends IDisposable, so whoever holds a room controller must dispose it once the room is no
    /// longer used.
    /// </summary>
    public interface IRoomController : IDisposable
    {
        string Name { get; }

        IStandardRoom StandardRoom { get; }

        StandardRoomWatcherMusic Music { get; }

        StandardRoomWatcherRadio Radio { get; }

        StandardRoomWatcherExternal External { get; }

        StandardRoomWatcherSenders Senders { get; }

        StandardRoomWatcherDisc Disc { get; }

        IStandardRoomTime Time { get; }

        IStandardRoomInfo Info { get; }

        IStandardPlaylistWriter Playlist { get; }

        IStandardRoomController Controller { get; }
    }
}

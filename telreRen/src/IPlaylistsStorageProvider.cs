/*
 * Playlist source: a watchable playlist collection, a command queue, and a watchable enabled flag.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace telreRen
{
    public interface IPlaylistsStorageProvider : IDisposable
    {
        IWatchable<IEnumerable<IPlaylist>> WatchablePlaylists { get; }
        ICommandQueue CommandQueue { get; }
        IWatchable<bool> Enabled { get; }
    }
}

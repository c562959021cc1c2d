/*
 * Playlist contracts. A collector either creates a titled playlist or appends to an existing one.
 * A disposable controller covers one endpoint's playlists: it maps media datums to playlists and
 * tracks, creates playlists from metadata at a position, holds the view being edited and watches
 * whether inserting is available.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;
using telreRen;

namespace Peldevio.KazooLib.Lib
{
    public interface IPlaylistTrackCollector
    {
        void Create( string aTitle );
        void Append( IPlaylist aPlaylist );
    }

    public interface IPlaylistsController : IDisposable
    {
        IProxyMediaEndpoint Endpoint { get; }
        IWatchable<IEnumerable<IPlaylist>> WatchablePlaylists { get; }
        ICommandQueue CommandQueue { get; }

        IWatchable<bool> Enabled { get; }

        IPlaylist GetPlaylist( IMediaDatum aMediaDatum );
        ITrack GetTrack( IMediaDatum aMediaDatum, IPlaylist aPlaylist );
        IPlaylist CreatePlaylist( IEnumerable<IMediaMetadata> aTracks, string aTitle, uint aPosition );

        Views.EditablePlaylistView CurrentEditingView { get; set; }

        IWatchable<bool> InsertAvailable { get; }

        /// <summary>
        /// Paired hooks that report watchers being added to and removed from InsertAvailable.
        /// </summary>
        void TempLogging_InsertAvailableWatcherAdded( Object aWatcher, string aIdentifier );
        void TempLogging_InsertAvailableWatcherRemoved( Object aWatcher );

        /// <summary>
        /// The completion callback receives a uint, and aError is called on failure.
        /// </summary>
        IPlaylistTrackCollector CreateTrackCollector( IProxyMediaEndpoint aMediaEndpoint, IEnumerable<IMediaDatum> aMediaDatums, Action<uint> aActionComplete, Action aError );
    }
}

/*
 * Keeps an ordered in-memory list of playlists in step with an ordered storage provider and
 * publishes it through a watchable. The list is loaded in the background at construction and again
 * whenever storage raises Changed; a load replaces the list only when some Id, UpdateId or order
 * differs. Changes arrive as commands on the CommandQueue, whose handler GetCommandAction turns
 * each into an Action that checks input against the in-memory list, writes to storage, renumbers
 * positions from zero and republishes. Track changes become whole-playlist updates, so every write
 * passes through the playlist methods, which take iLock.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace telreRen
{
    /// <summary>
    /// <see cref="IPlaylistsStorageProvider"/>
    /// </summary>
    /// <remarks>Relies on an underlying <see cref="IOrderedStorageProvider<IPlaylist>"
    /// that maintains version (and updateID) accross all Playlists as we store that in the
    /// container</remarks>
    public class LocalPlaylistsStorageProvider : IPlaylistsStorageProvider
    {
        /// <summary>
        /// Equal only when both Id and UpdateId match; since every write here stamps a fresh
        /// UpdateId, a rewritten playlist differs from its old copy.
        /// </summary>
        private sealed class PlaylistsComparer : IEqualityComparer<IPlaylist>
        {
            public bool Equals(IPlaylist x, IPlaylist y)
            {
                return (x.Id == y.Id && x.UpdateId == y.UpdateId);
            }

            public int GetHashCode(IPlaylist obj)
            {
                return obj.Id.GetHashCode() ^ obj.UpdateId.GetHashCode();
            }
        }

        private readonly IWatchableThread iWatchableThread;
        private IOrderedStorageProvider<IPlaylist> iStorage;
        private object iLock;
        /// <summary>
        /// Read and replaced under iLock; it is swapped for a new list rather than changed in
        /// place, so a list handed to the watchable stays as published.
        /// </summary>
        private IEnumerable<IPlaylist> iCurrentPlaylists;
        /// <summary>
        /// Belongs to the latest Reload; cancelling it marks older loads as stale.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;
        private Watchable<IEnumerable<IPlaylist>> iWatchablePlaylists;
        private bool iDisposed;
        private readonly ICommandQueue iCommandQueue;
        /// <summary>
        /// False until the first load is applied, and set false again on Dispose.
        /// </summary>
        private readonly Watchable<bool> iEnabled;

        public LocalPlaylistsStorageProvider(IWatchableThread aWatchableThread, IOrderedStorageProvider<IPlaylist> aStorage)
        {
            iWatchableThread = aWatchableThread;
            iCurrentPlaylists = new List<IPlaylist>();

            iWatchablePlaylists = new Watchable<IEnumerable<IPlaylist>>(
                iWatchableThread,
                "LocalPlaylistsStorageProvider",
                iCurrentPlaylists);

            iStorage = aStorage;

            iCommandQueue = new CommandQueue(GetCommandAction);

            iEnabled = new Watchable<bool>(iWatchableThread, "LocalPlaylistsStorageProvier.Loaded", false);

            iStorage.Changed += (s, e) =>
            {
                Reload();
            };

            // Must be set before the Reload call below, which locks on it.
            iLock = new object();

            // reload all playlists from storage
            Reload();
        }

        public IWatchable<bool> Enabled
        {
            get
            {
                return iEnabled;
            }
        }

        public IWatchable<IEnumerable<IPlaylist>> WatchablePlaylists
        {
            get
            {
                return iWatchablePlaylists;
            }
        }

        public ICommandQueue CommandQueue
        {
            get
            {
                return iCommandQueue;
            }
        }

        /// <summary>
        /// Only builds the Action; nothing is checked or run until the queue executes it. An
        /// exception from that Action faults the command's task and, through the queue's chaining,
        /// stops the rest of its batch.
        /// </summary>
        private Action GetCommandAction(ICommand aCommand)
        {
            if (aCommand is IDataCommand<IPlaylist>)
            {
                var playlistCommand = (IDataCommand<IPlaylist>)aCommand;

                switch (playlistCommand.Action)
                {
                    case EDataAction.Create:
                        return () => CreatePlaylist(playlistCommand.Data);
                    case EDataAction.Update:
                        return () => UpdatePlaylist(playlistCommand.Data);
                    case EDataAction.Delete:
                        return () => DeletePlaylist(playlistCommand.Data);
                    // A move is an Update of a copy whose Position is the target: moving the
                    // playlist at 2 to 0 in [A,B,C] gives [C,A,B]. The null check comes first
                    // because the Playlist copy constructor reads from the data.
                    case EDataAction.Move:
                        return () =>
                        {
                            Do.Assert(playlistCommand is IMoveDataCommand<IPlaylist>);

                            if (playlistCommand.Data == null)
                            {
                                throw new ItemNullException<IPlaylist>();
                            }

                            UpdatePlaylist(new Playlist(playlistCommand.Data) { Position = ((IMoveDataCommand<IPlaylist>)playlistCommand).To });
                        };
                }
            }
            else if (aCommand is IDataCommand<ITrack>)
            {
                var trackCommand = (IDataCommand<ITrack>)aCommand;

                switch (trackCommand.Action)
                {
                    case EDataAction.Create:
                        return () => CreateTrack(trackCommand.Data);
                    case EDataAction.Update:
                        return () => UpdateTrack(trackCommand.Data);
                    case EDataAction.Delete:
                        return () => DeleteTrack(trackCommand.Data);
                    case EDataAction.Move:
                        // Same as the playlist move, but through UpdateTrack, so the track is
                        // reinserted at To within its own playlist.
                        return () =>
                        {
                            Do.Assert(trackCommand is IMoveDataCommand<ITrack>);

                            if (trackCommand.Data == null)
                            {
                                throw new ItemNullException<ITrack>();
                            }

                            UpdateTrack(new Track(trackCommand.Data) { Position = ((IMoveDataCommand<ITrack>)trackCommand).To });
                        };
                }
            }

            // Reached for any other command type and for an action kind not matched above; the
            // failure surfaces when the queue runs it.
            return () => { throw new CommandNotFoundException(aCommand); };
        }

        /// <summary>
        /// Each call supersedes any load still in progress.
        /// </summary>
        private void Reload()
        {
            lock (iLock)
            {
                // cancel any running loads
                if (iCancellationTokenSource != null)
                {
                    iCancellationTokenSource.Cancel();
                }

                // create a new cancellation token for this run
                iCancellationTokenSource = new CancellationTokenSource();
                var cancellationToken = iCancellationTokenSource.Token;

                // load all playlists in the background
                Task.Factory.StartNew(() =>
                {
                    // Load receives the token and may stop early; the check below then drops a
                    // partial or stale result.
                    var playlists = iStorage.Load(cancellationToken);
                    // ready to update if the task hasn't been cancelled
                    if (!cancellationToken.IsCancellationRequested)
                    {

                        // lock in order to update the result directly
                        lock (iLock)
                        {
                            // only call update and the Changed event if there is a change
                            if (HasChanges(iCurrentPlaylists, playlists))
                            {
                                iCurrentPlaylists = playlists;
                                UpdateWatchable(iCurrentPlaylists);
                            }

                            // Scheduled even when nothing changed, so the first completed load
                            // enables the service even for an empty store.
                            iWatchableThread.Schedule(() =>
                            {
                                // ensure after first reload the service is enabled
                                iEnabled.Update(true);
                            });
                        }
                    }

                }, cancellationToken);
            }
        }

        /// <summary>
        /// SequenceEqual is order sensitive: [A,B] against [B,A] counts as a change even with
        /// identical UpdateIds. A reload that reads back exactly what was written here matches, and
        /// nothing is republished.
        /// </summary>
        private bool HasChanges(IEnumerable<IPlaylist> aPrevious, IEnumerable<IPlaylist> aNew)
        {
            return !aPrevious.SequenceEqual(aNew, new PlaylistsComparer());
        }

        /// <summary>
        /// Dispose runs its body through iWatchableThread too, and an update scheduled after
        /// disposal is dropped by the iDisposed check.
        /// </summary>
        private void UpdateWatchable(IEnumerable<IPlaylist> aPlaylists)
        {
            iWatchableThread.Schedule(() =>
            {
                if (!iDisposed)
                {
                    iWatchablePlaylists.Update(aPlaylists);
                }
            });
        }

        /// <summary>
        /// Position may equal the count, which appends: with three playlists, Position 3 adds at
        /// the end and Position 4 throws.
        /// </summary>
        private void CreatePlaylist(IPlaylist aPlaylist)
        {
            lock (iLock)
            {
                ValidatePlaylist(aPlaylist);

                if (iCurrentPlaylists.Count(p => p.Id == aPlaylist.Id) != 0)
                {
                    throw new ItemAlreadyExistsException<IPlaylist>(aPlaylist);
                }
                else if (aPlaylist.Position > iCurrentPlaylists.Count())
                {
                    throw new ItemIndexOutOfRangeException<IPlaylist>(aPlaylist);
                }

                List<IPlaylist> workingPlaylists = new List<IPlaylist>(iCurrentPlaylists);
                var now = DateTime.Now;
                // What is stored, and kept in the in-memory list, gets a fresh UpdateId and
                // timestamps.
                var createdPlaylist = new Playlist(aPlaylist) { UpdateId = Guid.NewGuid().ToString(), Created = now, LastModified = now };
                // Inserting at index 1 of [A0,B1,C2] gives [A0,N1,B1,C2]; RenumberPlaylists then
                // rewrites B as 2 and C as 3 in storage.
                workingPlaylists.Insert((int)aPlaylist.Position, createdPlaylist);
                Do.Assert(workingPlaylists.Count(p => p.Id == aPlaylist.Id) == 1);

                iStorage.Create(createdPlaylist);
                // iCurrentPlaylists is replaced only after every storage call has returned, so an
                // exception leaves the in-memory list unchanged.
                iCurrentPlaylists = RenumberPlaylists(workingPlaylists);
                UpdateWatchable(iCurrentPlaylists);
            }
        }

        /// <summary>
        /// Unlike create, Position must be below the count, since the playlist already holds a
        /// slot: in a list of three, valid targets are 0 to 2.
        /// </summary>
        private void UpdatePlaylist(IPlaylist aPlaylist)
        {
            lock (iLock)
            {
                ValidatePlaylist(aPlaylist);
                IPlaylist loadedPlaylist = GetExistingPlaylist(aPlaylist);

                if (aPlaylist.Position >= iCurrentPlaylists.Count())
                {
                    throw new ItemIndexOutOfRangeException<IPlaylist>(aPlaylist);
                }

                List<IPlaylist> workingPlaylists = new List<IPlaylist>(iCurrentPlaylists);

                // Created and other fields come from the caller's copy; only UpdateId and
                // LastModified are restamped.
                var updatedPlaylist = new Playlist(aPlaylist) { UpdateId = Guid.NewGuid().ToString(), LastModified = DateTime.Now };

                workingPlaylists.Remove(loadedPlaylist);
                workingPlaylists.Insert((int)updatedPlaylist.Position, updatedPlaylist);
                Do.Assert(workingPlaylists.Count(p => p.Id == aPlaylist.Id) == 1);

                iStorage.Update(updatedPlaylist);

                iCurrentPlaylists = RenumberPlaylists(workingPlaylists);
                UpdateWatchable(iCurrentPlaylists);
            }
        }

        /// <summary>
        /// Storage receives the caller's object; the rest are renumbered to close the gap, so
        /// deleting A from [A0,B1,C2] rewrites B as 0 and C as 1.
        /// </summary>
        private void DeletePlaylist(IPlaylist aPlaylist)
        {
            lock (iLock)
            {
                ValidatePlaylist(aPlaylist);
                // Used only to throw ItemNotFoundException when no playlist has this Id.
                var existingPlaylist = GetExistingPlaylist(aPlaylist);

                List<IPlaylist> workingPlaylists = new List<IPlaylist>(iCurrentPlaylists);

                workingPlaylists.Remove(iCurrentPlaylists.First(p => p.Id == aPlaylist.Id));
                Do.Assert(workingPlaylists.Count(p => p.Id == aPlaylist.Id) == 0);

                iStorage.Delete(aPlaylist);

                iCurrentPlaylists = RenumberPlaylists(workingPlaylists);
                UpdateWatchable(iCurrentPlaylists);
            }
        }

        /// <summary>
        /// Track operations take no lock themselves; the change is applied through UpdatePlaylist,
        /// which locks and gives the playlist a fresh UpdateId.
        /// </summary>
        private void CreateTrack(ITrack aTrack)
        {
            ValidateTrack(aTrack);

            // get the collection the tracks supplied are in
            var existingPlaylist = GetExistingPlaylist(aTrack);

            if (aTrack.Position > existingPlaylist.Tracks.Count())
            {
                throw new ItemIndexOutOfRangeException<ITrack>(aTrack);
            }

            // check for a track with the same id
            if (existingPlaylist.Tracks.Any(t => t.Id == aTrack.Id))
            {
                throw new ItemAlreadyExistsException<ITrack>(aTrack);
            }

            List<ITrack> workingList = new List<ITrack>(existingPlaylist.Tracks);
            Do.Assert(aTrack.Position <= workingList.Count);
            // Inserting X at 1 into [t0,t1] gives [t0,X,t1]; RenumberTracks then gives t1 position
            // 2.
            workingList.Insert((int)aTrack.Position, aTrack);

            // now save it
            UpdatePlaylist(new Playlist(existingPlaylist) { Tracks = RenumberTracks(workingList) });
        }

        /// <summary>
        /// Moving a track from 0 to 2 in [a,b,c] removes it, then reinserts it, giving [b,c,a],
        /// renumbered 0 to 2.
        /// </summary>
        private void UpdateTrack(ITrack aTrack)
        {
            ValidateTrack(aTrack);

            var existingPlaylist = GetExistingPlaylist(aTrack);
            var existingTrack = GetExistingTrack(aTrack);

            if (aTrack.Position >= existingPlaylist.Tracks.Count())
            {
                throw new ItemIndexOutOfRangeException<ITrack>(aTrack);
            }

            List<ITrack> workingList = new List<ITrack>(existingPlaylist.Tracks);
            Do.Assert(workingList.Remove(existingTrack));
            workingList.Insert((int)aTrack.Position, aTrack);

            UpdatePlaylist(new Playlist(existingPlaylist) { Tracks = RenumberTracks(workingList) });
        }

        private void DeleteTrack(ITrack aTrack)
        {
            ValidateTrack(aTrack);

            IPlaylist existingPlaylist = GetExistingPlaylist(aTrack);
            // The stored track is found by Id; the tracks after it shift down by one.
            ITrack existingItem = GetExistingTrack(aTrack);

            List<ITrack> workingList = new List<ITrack>(existingPlaylist.Tracks);
            Do.Assert(workingList.Remove(existingItem));

            UpdatePlaylist(new Playlist(existingPlaylist) { Tracks = RenumberTracks(workingList) });
        }

        private ITrack GetExistingTrack(ITrack aTrack)
        {
            ValidateTrack(aTrack);

            // get the corresponding playlist for this track
            IPlaylist loadedPlaylist = GetExistingPlaylist(aTrack);

            // SingleOrDefault throws InvalidOperationException if two tracks in the playlist share
            // the Id.
            var loadedTrack = loadedPlaylist.Tracks.SingleOrDefault(t => t.Id == aTrack.Id);
            if (loadedTrack == null)
            {
                throw new ItemNotFoundException<ITrack>(aTrack);
            }

            return loadedTrack;
        }

        private IPlaylist GetExistingPlaylist(ITrack aTrack)
        {
            ValidateTrack(aTrack);

            // The lookup uses the Id on aTrack.Playlist, so a track must carry its parent
            // playlist.
            var loadedPlaylist = GetExistingPlaylist(aTrack.Playlist);

            // A Position equal to the track count passes here; UpdateTrack narrows this to below
            // the count.
            if (aTrack.Position > loadedPlaylist.Tracks.Count())
            {
                throw new ItemIndexOutOfRangeException<ITrack>(aTrack);
            }

            return loadedPlaylist;
        }

        private IPlaylist GetExistingPlaylist(IPlaylist aPlaylist)
        {
            ValidatePlaylist(aPlaylist);

            // Matched by Id alone; SingleOrDefault throws InvalidOperationException if two
            // playlists share the Id.
            var existingPlaylist = iCurrentPlaylists.SingleOrDefault(p => p.Id == aPlaylist.Id);
            if (existingPlaylist == null)
            {
                throw new ItemNotFoundException<IPlaylist>(aPlaylist);
            }

            return existingPlaylist;
        }

        private void ValidateTrack(ITrack aTrack)
        {
            if (aTrack == null)
            {
                throw new ItemNullException<ITrack>();
            }

            if (String.IsNullOrEmpty(aTrack.Id))
            {
                throw new InvalidItemException<ITrack>(aTrack);
            }
        }

        private void ValidatePlaylist(IPlaylist aPlaylist)
        {
            if (aPlaylist == null)
            {
                throw new ItemNullException<IPlaylist>();
            }

            if (String.IsNullOrEmpty(aPlaylist.Id))
            {
                throw new InvalidItemException<IPlaylist>(aPlaylist);
            }
        }

        /// <summary>
        /// Positions become 0 to n-1 in list order; only playlists whose Position differs are
        /// copied with a new UpdateId and written to storage. All callers here hold iLock.
        /// </summary>
        private IEnumerable<IPlaylist> RenumberPlaylists(IEnumerable<IPlaylist> aPlaylists)
        {
            var renumberedPlaylists = new List<IPlaylist>();
            uint position = 0;
            foreach (var playlist in aPlaylists)
            {
                IPlaylist newPlaylist = playlist;
                if (playlist.Position != position)
                {
                    // create new playlist with new Position and store it
                    newPlaylist = new Playlist(playlist) { Position = position, UpdateId = Guid.NewGuid().ToString() };
                    iStorage.Update(newPlaylist);

                }
                position++;

                renumberedPlaylists.Add(newPlaylist);
            }

            return renumberedPlaylists.AsEnumerable();
        }

        /// <summary>
        /// In memory only; tracks reach storage inside their playlist when UpdatePlaylist writes
        /// it.
        /// </summary>
        private IList<ITrack> RenumberTracks(IList<ITrack> aTracks)
        {
            // renumber them all correctly for consistency

            var renumberedTracks = new List<ITrack>();
            UInt32 position = 0;
            foreach (var track in aTracks)
            {
                if (track.Position != position)
                {
                    renumberedTracks.Add(new Track(track) { Position = position });
                }
                else
                {
                    renumberedTracks.Add(track);
                }

                position++;
            }

            return renumberedTracks;
        }

        /// <summary>
        /// iEnabled is set false before disposal so watchers see the service disabled; disposing
        /// the command queue cancels commands not yet run.
        /// </summary>
        public void Dispose()
        {
            iWatchableThread.Execute(() =>
            {
                Do.Assert(!iDisposed);

                iDisposed = true;
                iWatchablePlaylists.Dispose();

                iEnabled.Update(false);
                iEnabled.Dispose();

                iCommandQueue.Dispose();
            });
        }
    }
}

using System.Collections.Generic;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace telreRen
{
    /// <summary>
    /// Turns stored playlists and tracks into browse data and back: a playlist's datum is keyed by
    /// its Id, a track's by its playlist's Id and its own.
    /// </summary>
    public class PlaylistsMediaDatumFactory
    {
        private readonly ITagManager iTagManager;

        public PlaylistsMediaDatumFactory(ITagManager aTagManager, IBrowseTreeSupport aSupport)
        {
            iTagManager = aTagManager;
            Support = aSupport;
        }

        public IBrowseTreeSupport Support { get; private set; }

        public IMediaDatum Create(IPlaylist aPlaylist)
        {
            return new MediaDatum(aPlaylist.MediaDatum, Support.CreatePlaylist(null, aPlaylist.Id).Id, iTagManager.Playlist.Playlist);
        }

        public IMediaDatum Create(ITrack aTrack)
        {
            var playlist = Support.CreatePlaylist(null, aTrack.Playlist.Id);
            return new MediaDatum(aTrack.MediaDatum, Support.CreateTrack(playlist, aTrack.Id).Id);
        }

        /// <summary>
        /// A new playlist titled aTitle holding one track per metadata, in order.
        /// </summary>
        public IPlaylist CreatePlaylist(IEnumerable<IMediaMetadata> aTracks, string aTitle, uint aPosition)
        {
            var playlist = new Playlist() { Position = aPosition };

            var datum = Support.CreatePlaylist(null, playlist.Id);
            datum.Add(iTagManager.Playlist.Title, aTitle);
            // Browsing loads a playlist's tracks only for a datum with a container title.
            datum.Add(iTagManager.Container.Title, aTitle);
            playlist.MediaDatum = datum;

            var tracks = new List<ITrack>();
            foreach (var metadata in aTracks)
            {
                tracks.Add(new Track(playlist) { Position = (uint)tracks.Count, MediaDatum = new MediaDatum(metadata, string.Empty) });
            }
            playlist.Tracks = tracks;

            return playlist;
        }
    }
}

/*
 * Turns Tidal albums, artists, playlists and tracks into media data. Each method has the shared
 * browse-tree support create the node under its parent, keyed by the item's id, and then adds
 * tags. Artwork is always requested square at 512 pixels. The tags written here include those the
 * album and artist comparers sort on: Disc, Track, AlbumYear and Type.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Builds the browse data for Tidal items. Tracks carry a tidal://track?trackId= uri that the
    /// player resolves; playlists are keyed by their uuid.
    /// </summary>
    internal class TidalMediaDatumFactory
    {
        private const uint kArtworkSize = 512;
        private readonly ITagManager iTagManager;

        public TidalMediaDatumFactory(ITagManager aTagManager, IBrowseTreeSupport aSupport)
        {
            iTagManager = aTagManager;
            Support = aSupport;
        }

        public IBrowseTreeSupport Support { get; private set; }

        public IMediaDatum CreateAlbum(IMediaDatum aParent, IAlbum aAlbum)
        {
            var datum = Support.CreateAlbum(aParent, aAlbum.Id.ToString());
            datum.Add(iTagManager.Container.Title, aAlbum.Title);
            datum.Add(iTagManager.Audio.AlbumTitle, aAlbum.Title);
            datum.Add(iTagManager.Audio.AlbumArtist, aAlbum.ArtistName);
            // Only the year of the release date is kept, as text, and ArtistAlbumComparer compares
            // it as a string.
            datum.Add(iTagManager.Audio.AlbumYear, aAlbum.ReleaseDate.Year.ToString());
            datum.Add(iTagManager.Audio.Type, aAlbum.Type);
            datum.Add(iTagManager.Container.Artwork, aAlbum.ArtworkUri(kArtworkSize, kArtworkSize));
            return datum;
        }

        /// <summary>
        /// An album listed under the artist aArtistId; when another artist made it, it counts as a
        /// compilation the artist appears on.
        /// </summary>
        public IMediaDatum CreateAlbum(IMediaDatum aParent, IAlbum aAlbum, string aArtistId)
        {
            // The cast relies on Support.CreateAlbum returning a MediaDatum; any other IMediaDatum
            // throws InvalidCastException here.
            var datum = (MediaDatum)CreateAlbum(aParent, aAlbum);
            // The ids are compared as text, so the album artist's id is converted to match
            // aArtistId. When they differ, a Type of COMPILATION is added, a value outside
            // ArtistAlbumComparer's three named types.
            if (aAlbum.ArtistId.ToString() != aArtistId)
            {
                datum.Add(iTagManager.Audio.Type, new MediaValue("COMPILATION"));
            }
            return datum;
        }

        public IMediaDatum CreateArtist(IMediaDatum aParent, IArtist aArtist)
        {
            var datum = Support.CreateArtist(aParent, aArtist.Id.ToString());
            datum.Add(iTagManager.Container.Title, aArtist.Name);
            datum.Add(iTagManager.Audio.Artist, aArtist.Name);
            datum.Add(iTagManager.Container.Artwork, aArtist.ArtworkUri(kArtworkSize, kArtworkSize));
            return datum;
        }

        public IMediaDatum CreatePlaylist(IMediaDatum aParent, IPlaylist aPlaylist)
        {
            var datum = Support.CreatePlaylist(aParent, aPlaylist.Uuid);
            datum.Add(iTagManager.Container.Title, aPlaylist.Title);
            datum.Add(iTagManager.Playlist.Title, aPlaylist.Title);
            // The description is stored under Playlist.PlaylistTitle, and only when it has text,
            // so an empty description adds no tag.
            if (!string.IsNullOrEmpty(aPlaylist.Description))
            {
                datum.Add(iTagManager.Playlist.PlaylistTitle, aPlaylist.Description);
            }
            datum.Add(iTagManager.Container.Artwork, aPlaylist.ArtworkUri(kArtworkSize, kArtworkSize));
            return datum;
        }

        public IMediaDatum CreateTrack(IMediaDatum aParent, ITrack aTrack)
        {
            // By default, track and disc numbers are written.
            return CreateTrack(aParent, aTrack, true);
        }

        /// <summary>
        /// aWithTrackNumber is false for a playlist's tracks, whose album track numbers mean nothing
        /// there.
        /// </summary>
        public IMediaDatum CreateTrack(IMediaDatum aParent, ITrack aTrack, bool aWithTrackNumber)
        {
            var datum = Support.CreateTrack(aParent, aTrack.Id.ToString());
            datum.Add(iTagManager.Audio.Title, aTrack.Title);
            datum.Add(iTagManager.Audio.Artist, aTrack.ArtistName);
            datum.Add(iTagManager.Audio.AlbumTitle, aTrack.AlbumName);
            datum.Add(iTagManager.Audio.Duration, aTrack.Duration.ToString());
            // Without these tags, AlbumTrackComparer would read both numbers as 0 for every track.
            if (aWithTrackNumber)
            {
                datum.Add(iTagManager.Audio.Track, aTrack.TrackNumber.ToString());
                datum.Add(iTagManager.Audio.Disc, aTrack.VolumeNumber.ToString());
            }
            // Track artwork is optional: a null or empty uri adds no Artwork tag. Albums, artists
            // and playlists always get one.
            var artwork = aTrack.ArtworkUri(kArtworkSize, kArtworkSize);
            if (!string.IsNullOrEmpty(artwork))
            {
                datum.Add(iTagManager.Audio.Artwork, artwork);
            }
            datum.Add(iTagManager.Audio.Uri, string.Format("tidal://track?trackId={0}", aTrack.Id));
            return datum;
        }

        /// <summary>
        /// aKey, aValue and the type tags go unchanged to the support's CreateContainer; this
        /// method adds only the title and any non-empty artwork.
        /// </summary>
        public IMediaDatum CreateContainer(IMediaDatum aParent, string aKey, string aValue, string aTitle, string aArtworkUri, params ITag[] aType)
        {
            var datum = Support.CreateContainer(aParent, aKey, aValue, aType);
            datum.Add(iTagManager.Container.Title, aTitle);
            if (!string.IsNullOrEmpty(aArtworkUri))
            {
                datum.Add(iTagManager.Container.Artwork, aArtworkUri);
            }
            return datum;
        }
    }
}

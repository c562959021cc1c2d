/*
 * Turns Qobuz catalogue objects into browse-tree media data. Each Create method asks the shared
 * IBrowseTreeSupport for a node of the right kind under aParent, then adds tag values taken from
 * the tag manager. Albums, artists and album-backed tracks get their artwork through AddArtwork,
 * while playlists add their 300-size images directly. Track nodes also get a playable uri built
 * from the track id. Containers give plain navigation nodes a title and optional artwork.
 */
using System;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Qobuz.MediaEndpoint
{
    /// <summary>
    /// Builds the browse data for Qobuz items. Tracks carry a qobuz://track?trackId= uri that the
    /// player resolves; artwork values go from the largest image to the smallest.
    /// </summary>
    internal class QobuzMediaDatumFactory
    {
        private readonly ITagManager iTagManager;

        public QobuzMediaDatumFactory(ITagManager aTagManager, IBrowseTreeSupport aSupport)
        {
            iTagManager = aTagManager;
            Support = aSupport;
        }

        /// <summary>
        /// This is the same support instance the endpoint gives its favourites manager, so nodes
        /// built by both carry one codec id.
        /// </summary>
        public IBrowseTreeSupport Support { get; private set; }

        public IMediaDatum CreateAlbum(IMediaDatum aParent, IAlbum aAlbum)
        {
            var datum = Support.CreateAlbum(aParent, aAlbum.Id);
            // The album title goes into both the container title tag and the audio album title
            // tag.
            datum.Add(iTagManager.Container.Title, aAlbum.Title);
            datum.Add(iTagManager.Audio.AlbumTitle, aAlbum.Title);
            datum.Add(iTagManager.Audio.AlbumArtist, aAlbum.ArtistName);
            // ReleasedAt is Unix seconds held as text, and the year is taken in UTC. For example,
            // "86400" is 2 January 1970 and gives "1970". A non-numeric or null value makes
            // long.Parse throw, and no node is returned.
            datum.Add(iTagManager.Audio.AlbumYear, DateTimeOffset.FromUnixTimeSeconds(long.Parse(aAlbum.ReleasedAt)).Year.ToString());
            AddArtwork(datum, iTagManager.Container.Artwork, aAlbum.Image);
            return datum;
        }

        public IMediaDatum CreateArtist(IMediaDatum aParent, IArtist aArtist)
        {
            var datum = Support.CreateArtist(aParent, aArtist.Id);
            datum.Add(iTagManager.Container.Title, aArtist.Name);
            datum.Add(iTagManager.Audio.Artist, aArtist.Name);
            AddArtwork(datum, iTagManager.Container.Artwork, aArtist.Image);
            return datum;
        }

        public IMediaDatum CreatePlaylist(IMediaDatum aParent, IPlaylist aPlaylist)
        {
            // Playlist ids are converted to text here, while albums, artists and tracks pass their
            // Id through as it is.
            var datum = Support.CreatePlaylist(aParent, aPlaylist.Id.ToString());
            datum.Add(iTagManager.Container.Title, aPlaylist.Name);
            datum.Add(iTagManager.Playlist.Title, aPlaylist.Name);
            // The description is added only when it is non-empty, and it is stored under the
            // PlaylistTitle tag.
            if (!string.IsNullOrEmpty(aPlaylist.Description))
            {
                datum.Add(iTagManager.Playlist.PlaylistTitle, aPlaylist.Description);
            }
            // Images300 may be null. Otherwise each entry becomes one artwork value, in list
            // order.
            if (aPlaylist.Images300 != null)
            {
                foreach (var image in aPlaylist.Images300)
                {
                    datum.Add(iTagManager.Container.Artwork, image);
                }
            }
            return datum;
        }

        public IMediaDatum CreateTrack(IMediaDatum aParent, ITrack aTrack)
        {
            // This is the default for album track lists, so the track and disc numbers are
            // included.
            return CreateTrack(aParent, aTrack, true);
        }

        /// <summary>
        /// aWithTrackNumber is false for a playlist's tracks, whose album track numbers mean nothing
        /// there.
        /// </summary>
        public IMediaDatum CreateTrack(IMediaDatum aParent, ITrack aTrack, bool aWithTrackNumber)
        {
            var datum = Support.CreateTrack(aParent, aTrack.Id);
            datum.Add(iTagManager.Audio.Title, aTrack.Title);
            datum.Add(iTagManager.Audio.Artist, aTrack.ArtistName);
            datum.Add(iTagManager.Audio.AlbumTitle, aTrack.AlbumName);
            // Duration, track number and disc number are all stored as their ToString text.
            datum.Add(iTagManager.Audio.Duration, aTrack.Duration.ToString());
            if (aWithTrackNumber)
            {
                datum.Add(iTagManager.Audio.Track, aTrack.TrackNumber.ToString());
                datum.Add(iTagManager.Audio.Disc, aTrack.MediaNumber.ToString());
            }
            // A track with no album gets no album artist and no artwork. Tracks use Audio.Artwork,
            // whereas containers use Container.Artwork.
            if (aTrack.Album != null)
            {
                datum.Add(iTagManager.Audio.AlbumArtist, aTrack.Album.ArtistName);
                AddArtwork(datum, iTagManager.Audio.Artwork, aTrack.Album.Image);
            }
            datum.Add(iTagManager.Audio.Uri, string.Format("qobuz://track?trackId={0}", aTrack.Id));
            return datum;
        }

        public IMediaDatum CreateContainer(IMediaDatum aParent, string aKey, string aValue, string aTitle)
        {
            // An empty artwork uri means no artwork is added, and no type tags are passed.
            return CreateContainer(aParent, aKey, aValue, aTitle, string.Empty);
        }

        public IMediaDatum CreateContainer(IMediaDatum aParent, string aKey, string aValue, string aTitle, string aArtworkUri, params ITag[] aType)
        {
            // The aType tags go straight to the support to mark the container's kind; they may be
            // none.
            var datum = Support.CreateContainer(aParent, aKey, aValue, aType);
            datum.Add(iTagManager.Container.Title, aTitle);
            if (!string.IsNullOrEmpty(aArtworkUri))
            {
                datum.Add(iTagManager.Container.Artwork, aArtworkUri);
            }
            return datum;
        }

        private void AddArtwork(MediaDatum aDatum, ITag aTag, IImagePack aImage)
        {
            // A missing image pack adds nothing.
            if (aImage == null)
            {
                return;
            }
            foreach (var uri in new[] { aImage.Large, aImage.Small, aImage.Thumbnail })
            {
                // Null or empty sizes are skipped, so a pack with only a Small image gives exactly
                // one artwork value.
                if (!string.IsNullOrEmpty(uri))
                {
                    aDatum.Add(aTag, uri);
                }
            }
        }
    }
}

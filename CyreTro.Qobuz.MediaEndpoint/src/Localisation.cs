/*
 * Holds fixed display strings for the Qobuz endpoint's browse tabs and for its favourite,
 * purchased and user-playlist lists, exposed through ILocalisation. Every value is set once by the
 * constructor and cannot change afterwards, because each setter is private.
 */
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz.MediaEndpoint
{
    public class Localisation : ILocalisation
    {
        public Localisation(
            string aArtistTab,
            string aAlbumTab,
            string aPlaylistTab,
            string aTrackTab,
            string aMyArtists,
            string aMyAlbums,
            string aMyPlaylists,
            string aMyTracks,
            string aPurchasedAlbums,
            string aPurchasedTracks,
            string aUserPlaylists
        )
        {
            ArtistTab = aArtistTab;
            AlbumTab = aAlbumTab;
            PlaylistTab = aPlaylistTab;
            TrackTab = aTrackTab;
            // The aMy* arguments fill the Favourite* properties, so the four "my" labels passed in
            // become the favourite labels. Every parameter is a string, so the compiler will not
            // catch a swapped argument, and the argument order matters.
            FavouriteArtists = aMyArtists;
            FavouriteAlbums = aMyAlbums;
            FavouritePlaylists = aMyPlaylists;
            FavouriteTracks = aMyTracks;
            PurchasedAlbums = aPurchasedAlbums;
            PurchasedTracks = aPurchasedTracks;            
            UserPlaylists = aUserPlaylists;
        }

        public string ArtistTab { get; private set; }
        public string AlbumTab { get; private set; }
        public string PlaylistTab { get; private set; }
        public string TrackTab { get; private set; }

        public string FavouriteArtists { get; private set; }
        public string FavouriteAlbums { get; private set; }
        public string FavouritePlaylists { get; private set; }
        public string FavouriteTracks { get; private set; }
        
        public string PurchasedAlbums { get; private set; }
        public string PurchasedTracks { get; private set; }
        
        public string UserPlaylists { get; private set; }        
    }
}

/*
 * Holds the nine display strings the Tidal endpoint uses: four tab titles, four favourites
 * headings and a user-playlists heading. All are set once by the constructor and are read-only
 * afterwards.
 */
namespace CyreTro.Tidal.MediaEndpoint
{
    public class Localisation : ILocalisation
    {
        public Localisation(string aArtistTab, string aAlbumTab, string aPlaylistTab, string aTrackTab, 
                            string aMyArtists, string aMyAlbums, string aMyPlaylists, string aMyTracks, string aUserPlaylists)
        {
            ArtistTab = aArtistTab;
            AlbumTab = aAlbumTab;
            PlaylistTab = aPlaylistTab;
            TrackTab = aTrackTab;
            // The aMy* arguments fill the Favourite* properties. All nine parameters are strings,
            // so a caller that passes them in the wrong order compiles without error.
            FavouriteArtists = aMyArtists;
            FavouriteAlbums = aMyAlbums;
            FavouritePlaylists = aMyPlaylists;
            FavouriteTracks = aMyTracks;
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
        public string UserPlaylists { get; private set; }
    }
}

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Names of the top-level lists; they are written into datum ids and parsed back, so they must
    /// keep this spelling.
    /// </summary>
    public enum ETidalBrowseRoot
    {
        featured,
        genres,
        moods,
        favourites
    }

    /// <summary>
    /// Supplies display labels only.
    /// </summary>
    public interface ILocalisation
    {
        string FavouriteArtists { get; }
        string FavouriteAlbums { get; }
        string FavouritePlaylists { get; }
        string FavouriteTracks { get; }
        string UserPlaylists { get; }

        string ArtistTab { get; }
        string AlbumTab { get; }
        string PlaylistTab { get; }
        string TrackTab { get; }
    }
}

/*
 * Declares a three-value browse-root enum and an interface of read-only text properties for
 * favourites, user playlists, tabs and purchased items.
 */
namespace CyreTro.Qobuz.MediaEndpoint
{
    public enum EQobuzBrowseRoot
    {
        /// <summary>
        /// Members take the default underlying values 0, 1 and 2 in declaration order.
        /// </summary>
        featured,
        purchased,
        favourites
    }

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

        string PurchasedAlbums { get; }
        string PurchasedTracks { get; }
    }
}

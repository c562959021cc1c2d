/*
 * Describes a named browse root. Each Has flag is paired with one of four asynchronous getters,
 * for playlists, artists, albums or tracks, and each getter returns a snapshot.
 */
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    public interface IBrowseRoot
    {
        string Name { get; }
        string Path { get; }
        string RootType { get; }
        bool HasPlaylists { get; }
        bool HasArtists { get; }
        bool HasAlbums { get; }
        bool HasTracks { get; }

        Task<ISnapshot<IPlaylist>> GetPlaylists();
        Task<ISnapshot<IArtist>> GetArtists();
        Task<ISnapshot<IAlbum>> GetAlbums();
        Task<ISnapshot<ITrack>> GetTracks();
        string ArtworkUri(uint aWidth, uint aHeight);
    }
}

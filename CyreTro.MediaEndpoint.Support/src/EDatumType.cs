/*
 * Kinds of media datum; eRoot shares eContainer's value.
 */
namespace CyreTro.MediaEndpoint.Support
{
    public enum EDatumType
    {
        eAlbum,
        eArtist,
        ePlaylist,
        eTrack,
        eContainer,
        eRoot = eContainer
    }
}

/*
 * Contract for browse-tree nodes. Its factory methods create playlist, album, artist, track or
 * container data under a parent. Its query methods return a datum's key id, a path value found by
 * key, its type, and whether it is supported.
 */
using System.Diagnostics.CodeAnalysis;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IBrowseTreeSupport
    {
        MediaDatum CreatePlaylist(IMediaDatum aParentContainer, string aLeafId);
        MediaDatum CreateAlbum(IMediaDatum aParentContainer, string aLeafId);
        MediaDatum CreateArtist(IMediaDatum aParentContainer, string aLeafId);
        MediaDatum CreateTrack(IMediaDatum aParentContainer, string aLeafId);
        MediaDatum CreateContainer(IMediaDatum aParentContainer, string aPathKey, string aPathValue, params ITag[] aType);

        string GetKeyId(IMediaDatum aDatum);
        string Search(IMediaDatum aMediaDatum, string aPathKey);
        EDatumType GetDatumType(IMediaDatum aDatum);
        bool Supports(IMediaDatum aDatum);
    }
}

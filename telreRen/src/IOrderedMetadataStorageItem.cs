/*
 * Ordered storage item that also exposes an IMediaDatum for itself.
 */
using CyreTro.Os.App;

namespace telreRen
{
    public interface IOrderedMetadataStorageItem : IOrderedStorageItem
    {
        IMediaDatum MediaDatum { get; }
    }
}

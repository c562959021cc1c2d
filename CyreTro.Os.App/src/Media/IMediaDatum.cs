using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A browsable item: its metadata, an endpoint-specific id and its type tags (none for a track;
    /// the first one tells album, artist, playlist, ...).
    /// </summary>
    public interface IMediaDatum : IMediaMetadata
    {
        string Id { get; }
        IEnumerable<ITag> Type { get; }
        IMediaMetadata Metadata { get; }
    }
}

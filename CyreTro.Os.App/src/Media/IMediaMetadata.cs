using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Tag/value pairs; the indexer gives null for a tag that is absent.
    /// </summary>
    public interface IMediaMetadata : IEnumerable<KeyValuePair<ITag, IMediaValue>>
    {
        IMediaValue this[ITag aTag] { get; }
    }
}

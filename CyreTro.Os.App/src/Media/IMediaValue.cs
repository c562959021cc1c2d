using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// One or more strings stored under a tag; Value is the first of them.
    /// </summary>
    public interface IMediaValue
    {
        string Value { get; }
        IEnumerable<string> Values { get; }
    }
}

using System.Collections.Generic;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A media source an app publishes through the framework; requests below it are its own.
    /// </summary>
    public interface IMediaEndpoint
    {
        string Id { get; }
        string Type { get; }
        string Info { get; }
        string Url { get; }
        string Artwork { get; }
        IEnumerable<string> Attributes { get; }
        IWatchable<string> Name { get; }
        IWatchable<bool> Enabled { get; }
        void HandleRequest(IHttpRequest aRequest, ILri aLri);
    }
}

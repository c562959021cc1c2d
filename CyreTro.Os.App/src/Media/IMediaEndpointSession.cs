using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Each request replaces Snapshot and then calls its callback; a failure calls Error instead.
    /// </summary>
    public interface IMediaEndpointSession : IDisposable
    {
        IWatchableSnapshot<IMediaDatum> Snapshot { get; }
        Action<MediaEndpointSessionError> Error { set; }
        void Browse(IMediaDatum aDatum, Action aCallback);
        void List(ITag aTag, Action aCallback);
        void Link(ITag aTag, string aValue, Action aCallback);
        void Match(ITag aTag, string aValue, Action aCallback);
        void Search(string aValue, Action aCallback);
    }
}

using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The network the framework serves media on: the machine's subnets and the adapter chosen.
    /// </summary>
    public interface IMediaNetwork
    {
        IWatchable<IEnumerable<ISubnet>> Subnets { get; }
        IWatchable<IAdapter> Adapter { get; }
    }

    /// <summary>
    /// The machine's network adapter chosen for media.
    /// </summary>
    public interface IAdapter
    {
    }

    /// <summary>
    /// The app publishing a media endpoint.
    /// </summary>
    public interface IMediaEndpointInfo
    {
    }

    /// <summary>
    /// Keeps a media endpoint published until disposed.
    /// </summary>
    public interface IMediaEndpointRegistration : IDisposable
    {
    }

    /// <summary>
    /// Content an app offers through the framework's UPnP media server.
    /// </summary>
    public interface IBrowsable
    {
    }

    /// <summary>
    /// The framework's UPnP media server as an app sees it.
    /// </summary>
    public interface IMediaUpnpServer
    {
        string Udn { get; }
        IEnumerable<string> IconPath { get; }
        IWatchable<string> Name { get; }
        void SetName(string aValue);
        void Start(ITagManager aTagManager, IBrowsable aBrowsable, Func<IEnumerable<string>, string> aUriHandler);
    }
}

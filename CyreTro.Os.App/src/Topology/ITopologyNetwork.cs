namespace CyreTro.Os.App
{
    /// <summary>
    /// The network of players and media servers, and the thread everything about them runs on.
    /// MediaEndpoints holds one endpoint per media server found.
    /// </summary>
    public interface ITopologyNetwork : IWatchableThread
    {
        ITagManager TagManager { get; }
        IWatchableUnordered<IProxyMediaEndpoint> MediaEndpoints { get; }
    }
}

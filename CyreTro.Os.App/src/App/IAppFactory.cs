namespace CyreTro.Os.App
{
    /// <summary>
    /// Describes an app and creates it for the handler that hosts it.
    /// </summary>
    public interface IAppFactory
    {
        IAppVersion Version { get; }
        string Name { get; }
        string Info { get; }
        string Url { get; }
        string Artwork { get; }
        string ManufacturerName { get; }
        string ManufacturerInfo { get; }
        string ManufacturerUrl { get; }
        string ManufacturerArtwork { get; }
        IApp Create(IAppHandler aAppHandler);
    }
}

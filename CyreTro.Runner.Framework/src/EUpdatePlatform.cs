namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// The platform a release in the update feed is built for.
    /// </summary>
    public enum EUpdatePlatform
    {
        Windows,
        MacOs,
        Linux
    }
}

namespace Peldevio.KazooLib
{
    /// <summary>
    /// Values are stored by number in settings, so members must keep their order; append new ones
    /// at the end.
    /// </summary>
    public enum SourceType
    {
        // KAVO-213 Explicit order required for backwards compatibility with settings
        NONE,
        MUSICLIBRARY,
        PLAYLISTS,
        RADIO,
        TUNEIN,
        TIDAL,
        QOBUZ,
        EXTERNAL,
        MULTIROOM
    }
}

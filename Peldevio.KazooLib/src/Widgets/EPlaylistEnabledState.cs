namespace Peldevio.KazooLib.Widgets
{
    /// <summary>
    /// Empty is kept apart from Disabled so an empty playlist can be shown differently; Pending
    /// means the playlist is not known yet.
    /// </summary>
    public enum EPlaylistEnabledState
    {
        Disabled,
        Enabled,
        Empty,
        Pending
    }
}

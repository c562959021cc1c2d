namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// When the device running the app may lock its screen.
    /// </summary>
    public enum EAutoLock
    {
        eNever,
        eCharging,
        eAlways
    }
}

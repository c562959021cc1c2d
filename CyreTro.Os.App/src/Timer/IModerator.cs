namespace CyreTro.Os.App
{
    /// <summary>
    /// Signal asks for the moderated action; Dispose drops any that is pending.
    /// </summary>
    public interface IModerator : ohLog.Interfaces.IModerator
    {
    }
}

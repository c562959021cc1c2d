namespace CyreTro.Tidal
{
    /// <summary>
    /// Streaming availability flags and start date shared by albums and tracks, all settable.
    /// </summary>
    public interface IStreamable
    {
        bool StreamReady { get; set; }
        string StreamStartDate { get; set; }
        bool AllowStreaming { get; set; }
        bool PremiumStreamingOnly { get; set; }
    }
}

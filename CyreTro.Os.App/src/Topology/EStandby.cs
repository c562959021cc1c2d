namespace CyreTro.Os.App
{
    /// <summary>
    /// KPendingStandby: standby was asked for and the product has not yet confirmed it.
    /// </summary>
    public enum EStandby
    {
        KOn,
        KPendingStandby,
        KStandby
    }
}

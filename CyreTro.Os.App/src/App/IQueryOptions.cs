namespace CyreTro.Os.App
{
    /// <summary>
    /// The options of the query the app was opened with.
    /// </summary>
    public interface IQueryOptions
    {
        bool Contains(string aKey);
        string this[string aKey] { get; }
    }
}

namespace CyreTro.Os.App
{
    /// <summary>
    /// A metadata key. Tags are made once by the tag manager and compared by reference.
    /// </summary>
    public interface ITag
    {
        uint Id { get; }
        string FullName { get; }
    }
}

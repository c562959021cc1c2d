/*
 * A read-only view of a record label's ids, album count, name and slug.
 */
namespace CyreTro.Qobuz
{
    public interface IRecordLabel
    {
        uint Id { get; }
        uint SupplierId { get; }
        uint AlbumsCount { get; }
        string Name { get; }
        string Slug { get; }
    }
}

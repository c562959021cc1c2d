/*
 * Holds a record label's id and name, with the ids and names of its sub-label and provider.
 */
namespace CyreTro.Tidal
{
    public interface IRecordLabel
    {
        uint Id { get; }
        string Name { get; }
        uint SubLabelId { get; }
        string SubLabelName { get; }
        uint ProviderId { get; }
        string ProviderName { get; }
    }
}

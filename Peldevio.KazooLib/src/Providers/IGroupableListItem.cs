/*
 * Supplies the group header text and the subtitle text for a list item value.
 */
namespace Peldevio.KazooLib.Providers
{
    public interface IGroupableListItem<T>
    {
        string GetGroupHeader(T aMediaPreset);

        string GetSubtitle(T aMediaPreset);
    }
}

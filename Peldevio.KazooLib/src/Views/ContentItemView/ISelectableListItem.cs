/*
 * Describes a list item with a selection id that can be selected and deselected.
 */
namespace Peldevio.KazooLib.Views.ContentItemView
{
    public interface ISelectableListItem
    {
        string SelectionId { get; }

        void Deselect();

        void Select();
    }
}

/*
 * Tracks which selectable list items are selected.
 */
namespace Peldevio.KazooLib.Views.ContentItemView
{

    /// <summary>
    /// Lets callers select or deselect a list item and ask whether it is selected.
    /// </summary>
    public interface IListSelectionManager
    {
        void Deselect(ISelectableListItem aItem);

        void Select(ISelectableListItem aItem);

        bool IsSelected(ISelectableListItem aItem);
    }
}

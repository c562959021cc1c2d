/*
 * Keeps a single list item selected: selecting one deselects the previous one and stores its
 * SelectionId, and IsSelected compares ids, not references, so any item with the stored id reports
 * selected.
 */
namespace Peldevio.KazooLib.Views.ContentItemView
{
    public class SingleItemListSelectionManager : IListSelectionManager
    {
        private ISelectableListItem iLastSelected;
        private string iSelectionId;

        public void Deselect(ISelectableListItem aItem)
        {
            // aItem is not used; going through Select(null) deselects whichever item is current.
            Select(null);
        }

        public void Select(ISelectableListItem aItem)
        {
            iLastSelected?.Deselect();

            iLastSelected = aItem;
            if (aItem != null)
            {
                aItem.Select();
                iSelectionId = aItem.SelectionId;
            }
            else
            {
                iSelectionId = null;
            }
        }

        public bool IsSelected(ISelectableListItem aItem)
        {
            return iSelectionId == aItem.SelectionId;
        }
    }
}

/*
 * A list selection manager that keeps no selection: Select and Deselect do nothing, and IsSelected
 * returns false for any item.
 */
using CyreTro.Org;
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Views.ContentItemView
{
    public class NoSelectionListSelectionManager : IListSelectionManager
    {
        public NoSelectionListSelectionManager()
        {
        }

        public void Deselect(ISelectableListItem aItem) { }
        public void Select(ISelectableListItem aItem) { }
        public bool IsSelected(ISelectableListItem aItem) { return false; }
    }
}

/*
 * Tile/list view toggle: two icon buttons share one container, and the chosen mode is kept in
 * iIsTileView and written to MusicViewPersistence on every change. The starting mode comes from
 * the persisted settings, and the common-text-active class marks whichever button matches the
 * current mode.
 */
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views;
using CyreTro.Os.App;
using CyreTro.Org;

namespace Peldevio.KazooLib.Widgets
{
    public class ViewToggleButtonWidget : IControl
    {
        private readonly JContainer iContainer;
        private const string TILE_ICON = "icon-TileView";
        private const string LIST_ICON = "icon-ListView";
        private bool iIsTileView;
        private JButton iTileIcon;
        private JButton iListIcon;
        private MusicViewPersistence iPersistence;

        public ViewToggleButtonWidget(AppTab aAppTab, MusicViewPersistence aPersistence)
        {
            iPersistence = aPersistence;

            iIsTileView = iPersistence.WatchableSettings.Value.IsTileView;

            iContainer = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("right btn-group");
            iTileIcon = aAppTab.TabHandler.HandlerOhJ.CreateButton(string.Empty).WithClass("btn-toolbar common-link " + TILE_ICON);
            iListIcon = aAppTab.TabHandler.HandlerOhJ.CreateButton(string.Empty).WithClass("btn-toolbar common-link " + LIST_ICON);
            iContainer.Add(iTileIcon);
            iContainer.Add(iListIcon);

            // Applies the persisted mode to the icons; this also writes the same value back
            // through SetIsTileView.
            ToggleIcon(iIsTileView);
            
            // Clicking an icon selects its mode even when that mode is already selected, and the
            // setting is saved again.
            iTileIcon.Vclick += (s, e) => ToggleIcon(true);
            iListIcon.Vclick += (s, e) => ToggleIcon(false);
        }

        private void ToggleIcon(bool aIsTileView)
        {
            iIsTileView = aIsTileView;
            iPersistence.SetIsTileView(iIsTileView);
            // Afterwards exactly one icon carries common-text-active: the list icon when false,
            // the tile icon when true.
            if (iIsTileView == false)
            {
                iTileIcon.RemoveClass("common-text-active");
                iListIcon.AddClass("common-text-active");
            }
            else
            {
                iListIcon.RemoveClass("common-text-active");
                iTileIcon.AddClass("common-text-active");
            }

        }
        
        public bool IsTileView
        {
            get { return iIsTileView; }
        }

        /// <summary>
        /// Disposing the container disposes the widget as a whole, since both buttons were added to
        /// it.
        /// </summary>
        public void Dispose()
        {
            iContainer.Dispose();
        }

        public IContainerControl Container
        {
            get { return iContainer; }
        }
        public string Id { get { return iContainer.Id; } }
    }
}

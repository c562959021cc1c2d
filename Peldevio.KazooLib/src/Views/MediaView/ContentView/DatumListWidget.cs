namespace Peldevio.KazooLib.Views.MediaView.ContentView {
    using System;

    using CyreTro.Os.App;
    using CyreTro.Org;

    using Peldevio.KazooLib.Lib;
    using Peldevio.KazooLib.Views.ContentItemView;

    /// <summary>
    /// Plain holder tying one list row's track widget, navigation item and root control together,
    /// plus the row index, which the caller can reassign. As a list control it stands for its
    /// navigation item.
    /// </summary>
    public class DatumListWidget : IViewControl {
        private ITrackWidget iTrackWidget;
        private ListItemMediaView iNavItem;
        private IControl iRootContainer;

        /// <summary>
        /// Settable so the same widget can be reused for a different row position.
        /// </summary>
        private Int32 iIndex;

        public DatumListWidget(ITrackWidget aTrackWidget, ListItemMediaView aNavItem, IControl aRootContainer) {
            iTrackWidget = aTrackWidget;
            iNavItem = aNavItem;
            iRootContainer = aRootContainer;
        }

        public Int32 Index {
            get { return iIndex; }
            set { iIndex = value; }
        }

        public ListItemMediaView NavItem {
            get { return iNavItem; }
        }

        public ITrackWidget TrackWidget {
            get { return iTrackWidget; }
        }

        public IControl RootContainer {
            get { return iRootContainer; }
        }

        public string Id {
            get { return iRootContainer.Id; }
        }

        public IContainerControl Container {
            get { return iNavItem.Container; }
        }

        public string Title {
            get { return iNavItem.Title; }
            set { iNavItem.Title = value; }
        }

        public event EventHandler<IndexedMediaDatumEventArgs> Clicked {
            add { iNavItem.Clicked += value; }
            remove { iNavItem.Clicked -= value; }
        }

        public string SelectionId {
            get { return iNavItem.SelectionId; }
        }

        public void Select() {
            iNavItem.Select();
        }

        public void Deselect() {
            iNavItem.Deselect();
        }

        /// <summary>
        /// Disposes the row's root container only; the provider's DestroyItem disposes the two
        /// widgets.
        /// </summary>
        public void Dispose() {
            iRootContainer.Dispose();
        }
    }
}

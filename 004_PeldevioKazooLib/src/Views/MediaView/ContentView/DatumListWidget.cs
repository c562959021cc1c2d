namespace Peldevio.KazooLib.Views.MediaView.ContentView {
    using System;

    using CyreTro.Os.App;
    using CyreTro.Org;

    using Peldevio.KazooLib.Lib;
    using Peldevio.KazooLib.Views.ContentItemView;

    /// <summary>
    /// Plain holder tying one list row's track widget, navigation item and root control together,
    /// plus the row index, which the caller can reassign.
    /// </summary>
    public class DatumListWidget {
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
    }
}

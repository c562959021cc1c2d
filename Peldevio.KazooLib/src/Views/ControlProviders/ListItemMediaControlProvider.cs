/*
 * Supplies ListItemMediaView rows and turns each row's click into one provider-level Clicked event
 * carrying the datum and index. Two callbacks given at construction decide for each row whether it
 * gets the active-text style (by index) and the adorned style (by datum). UpdateItem reapplies
 * both styles before it sets the content.
 */
using System;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views.CommonView;
using Peldevio.KazooLib.Views.ContentItemView;
using CyreTro.Org;
using CyreTro.Os.App;


namespace Peldevio.KazooLib.Views.ControlProviders
{

    class ListItemMediaControlProvider : IDynamicListControlProvider<ListItemMediaView, IMediaDatum>
    {
        private AppTab iAppTab;
        public event EventHandler<IndexedMediaDatumEventArgs> Clicked;
        /// <summary>
        /// Takes a list index and answers whether that row is the active one.
        /// </summary>
        private Func<int, bool> iIsSelected;
        private readonly Func<IMediaDatum, bool> iIsAdorned;
        private bool iIncludePreview;
        private readonly IListSelectionManager iSelectionManager;
        private readonly IProxyMediaEndpoint iProxyMediaEndpoint;
        private readonly IPlaylistsController iPlaylists;

        public ListItemMediaControlProvider(AppTab aAppTab, Func<int, bool> aIsSelected, bool aIncludePreview,
            Func<IMediaDatum, bool> aIsAdorned, IListSelectionManager aSelectionManager, IPlaylistsController aPlaylists, 
            IProxyMediaEndpoint aProxyMediaEndpoint)
        {
            iAppTab = aAppTab;
            iIsSelected = aIsSelected;
            iIncludePreview = aIncludePreview;
            iIsAdorned = aIsAdorned;
            iSelectionManager = aSelectionManager;
            iPlaylists = aPlaylists;
            iProxyMediaEndpoint = aProxyMediaEndpoint;
        }

        public ListItemMediaView CreateBlankItem(int aRingIndex)
        {
            var item = new ListItemMediaView(iAppTab, iIncludePreview, iSelectionManager, iPlaylists, iProxyMediaEndpoint);
            item.Clicked += (s, e) =>
            {
                // Copying the event to a local before the null check keeps the invoke from racing
                // with the last handler unsubscribing.
                var clicked = Clicked;
                // Listeners get a new args object with this provider as sender, still carrying the
                // row's datum and index.
                if (clicked != null)
                    clicked.Invoke(this, new IndexedMediaDatumEventArgs
                    {
                        Datum = e.Datum,
                        Index = e.Index,
                    });
            };
            return item;
        }

        public IControl GetRootControl(ListItemMediaView aControl)
        {
            return aControl;
        }

        public void UpdateItem(ListItemMediaView aItem, int aIndex, IMediaDatum aValue)
        {
            // Each class is both added and removed because the same control may be updated again
            // for another row; without the removal an old highlight would stay.
            if (iIsSelected(aIndex))
            {
                aItem.Container.AddClass("common-text-active");
            }
            else
            {
                aItem.Container.RemoveClass("common-text-active");
            }

            if (iIsAdorned(aValue))
            {
                aItem.Container.AddClass("list-item-adorned");
            }
            else
            {
                aItem.Container.RemoveClass("list-item-adorned");
            }

            // Content is set after the classes, so the new row appears with its styles already in
            // place.
            aItem.SetContent(aIndex, aValue);
        }

        public void DestroyItem(ListItemMediaView aControl)
        {
            aControl.Dispose();
        }

        public int Height
        {
            get
            {
                return 50;
            }
        }
    }
}

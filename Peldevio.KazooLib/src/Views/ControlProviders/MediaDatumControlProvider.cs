/*
 * Generic provider that leaves control construction to a factory given the ring index, fills a
 * control by calling SetContent with the datum and disposes it on destroy; every row uses one
 * fixed height.
 */
using System;

using CyreTro.Org;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Views.ControlProviders
{
    class MediaDatumControlProvider<T> : IDynamicListControlProvider<T, IMediaDatum> where T : IMediaDatumContentControl
    {
        private Func<int, T> iControlFactory;

        public MediaDatumControlProvider(Func<int, T> aControlFactory) {

            iControlFactory = aControlFactory;
        }

        public T CreateBlankItem(int aRingIndex)
        {
            return iControlFactory.Invoke(aRingIndex);
        }

        public IControl GetRootControl(T aControl)
        {
            return aControl;
        }

        public void UpdateItem(T aItem, int aIndex, IMediaDatum aValue)
        {
            // Only the datum reaches the control; the row index is not passed on.
            aItem.SetContent(aValue);
        }

        public void DestroyItem(T aControl)
        {
            aControl.Dispose();
        }

        public int Height
        {
            get
            {
                // NOTE Albums are tall
                return 250;
            }
        }
    }
}

/*
 * Presents a NoDataWidget's container as a view with nothing to refresh or scroll: ScrollPosition
 * always reads 0 and ignores writes.
 */
using Peldevio.KazooLib.Lib;
using CyreTro.Os.App;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views.ContentView
{
    public class NoDataView : ContainerWrapper<IContainerControl>, IView
    {
        public NoDataView(NoDataWidget aNoDataWidget)
            : base(aNoDataWidget.Container)
        {

        }

        public new void Refresh()
        {

        }

        public new int ScrollPosition { get { return 0; } set { } }
        public new void PreserveScrollPositionBeforeHide() { }

    }
}

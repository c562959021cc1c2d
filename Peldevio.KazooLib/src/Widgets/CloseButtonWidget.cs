using System;
using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Widgets
{
    // when creating a close button each controller should call this instead of newly creating the button
    public class CloseButtonWidget : IDisposable
    {
        JButton iContainer;

        public CloseButtonWidget(AppTab aAppTab, JDialog aDialog)
        {
            iContainer = aAppTab.TabHandler.HandlerOhJ.CreateButton(string.Empty)
                .WithClass("icon-Close", "close-btn-widget", "common-lg-icon", "common-link");

            iContainer.Vclick += (s, e) => { aDialog.CloseDialog(); };
            aDialog.Add(iContainer);
        }

        public void Dispose()
        {
            iContainer.Dispose();
        }
    }
}

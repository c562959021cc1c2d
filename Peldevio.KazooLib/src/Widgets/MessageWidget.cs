/*
 * Shows a short text message in a container that starts hidden. A VisibilityTimer is asked to show
 * it for 3000 and then calls the caller's onHide with this widget, so the caller can remove and
 * dispose it.
 */
#region Using Directives

using System;

using Peldevio.KazooLib.Lib;

using CyreTro.Os.App;
using CyreTro.Org;

#endregion

namespace Peldevio.KazooLib.Widgets
{
    public class MessageWidget: IControl, IDisposable
    {
        private IContainerControl iContainer;

        private VisibilityTimer iTimer;

        public MessageWidget(AppTab aAppTab, string aMessage, Action<MessageWidget> onHide)
        {
            iContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("message-widget");
            // Starts hidden so that it only appears through the timer's Show call.
            iContainer.Visible = false;

            var message = aAppTab.TabHandler.Handler.CreateLabel(aMessage).WithClass("message-widget-label");
            iContainer.Add(message);

            iContainer.FadeOut = 700;
            iContainer.FadeIn = 200;

            // The timer gets the same 200 and 700 durations as the container's fade settings
            // above.
            iTimer = new VisibilityTimer(iContainer, aAppTab.Network, 200, 700, () => onHide(this));
            iTimer.Show(3000);
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        public void Dispose()
        {
            iTimer.Dispose();
            ((IDisposable)iContainer).Dispose();
        }
    }
}

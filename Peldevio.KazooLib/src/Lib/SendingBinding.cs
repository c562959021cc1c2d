/*
 * Shows an icon while the room's zone sender has listeners other than the room's own satellites. A
 * watch on the zone sender rebuilds a watch on the zone receiver, which in turn rebuilds a watch
 * on the sender's HasListeners flag. Each level hides the icon and disposes its inner watch before
 * recreating it. UnBind releases all three watches and hides the icon.
 */
using System.Linq;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public class SendingBinding : ControlBinding
    {
        private readonly IContainerControl iIcon;
        private Binding<IZoneSender> iZoneSenderBinding = null;
        private Binding<IZoneReceiver> iZoneReceiverBinding = null;
        private Binding<bool> iHasListenersBinding = null;
        public SendingBinding(IContainerControl aIcon)
        {
            iIcon = aIcon;
        }

        protected override void UnBind()
        {
            if (iZoneSenderBinding != null)
            {
                iZoneSenderBinding.Dispose();
                iZoneSenderBinding = null;
            }

            if (iZoneReceiverBinding != null)
            {
                iZoneReceiverBinding.Dispose();
                iZoneReceiverBinding = null;
            }

            if (iHasListenersBinding != null)
            {
                iHasListenersBinding.Dispose();
                iHasListenersBinding = null;
            }

            iIcon.Visible = false;
        }

        protected override void Bind(IRoomController aCurrentRoom)
        {
            iZoneSenderBinding = new Binding<IZoneSender>(aCurrentRoom.StandardRoom.ZoneSender, zone =>
            {
                iIcon.Visible = false;
                if (iZoneReceiverBinding != null)
                {
                    iZoneReceiverBinding.Dispose();
                    iZoneReceiverBinding = null;
                }

                iZoneReceiverBinding = new Binding<IZoneReceiver>(aCurrentRoom.StandardRoom.ZoneReceiver, zoneReceiver =>
                {
                    if (iHasListenersBinding != null)
                    {
                        iHasListenersBinding.Dispose();
                        iHasListenersBinding = null;
                    }

                    iIcon.Visible = false;

                    // Unlike the other watches in this file, this one is keyed by an id string.
                    // Its callback ignores the flag itself and recomputes visibility from the
                    // listener and satellite collections.
                    iHasListenersBinding = new IdBinding<bool>("HeaderWidget.HasListeners", zone.HasListeners, hasListeners =>
                    {
                        // Except uses the values' default equality, so a listener counts as
                        // outside the room when it equals no satellite. For example, listeners {A,
                        // B} and satellites {A} leave {B}, and the icon is shown.
                        var diffList = zone.Listeners.Values.Except(zone.Room.Satellites.Values);
                        iIcon.Visible = diffList.Count() > 0;
                    });
                });
            });
        }
    }
}

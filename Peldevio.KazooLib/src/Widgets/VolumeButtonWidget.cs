/*
 * Shows a volume icon with a numeric badge and a volume dialog, keeping the icon, badge and
 * enabled state in step with the current room. SetRoom builds a chain of bindings: the room's zone
 * sender, then its zone receiver, then the HasListeners flag of the chosen zone. Each HasListeners
 * change replaces the volume controller and calls Bind, which watches HasVolume and, when it is
 * true, also Volume and Mute. Each level disposes the bindings below it before rebuilding them,
 * and UnBind drops the controller-level bindings and the controller itself.
 */
#region Using Directives


using Peldevio.KazooLib.Lib;

using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Views;

#endregion

namespace Peldevio.KazooLib.Widgets
{
    public class VolumeButtonWidget : IControl
    {
        private readonly IContainerControl iContainer;
        private readonly ILabelControl iBadge;
        /// <summary>
        /// Owned by this widget. It is created inside the HasListeners callback and disposed by
        /// UnBind before any replacement is made.
        /// </summary>
        private IVolumeController iVolumeController;
        private Binding<uint> iVolumeBinding;
        private Binding<bool> iVolumeControlBinding;
        private Binding<bool> iMuteBinding;
        private Binding<bool> iHasListenersBinding;
        /// <summary>
        /// These are the outer links of the chain, and each is released before the links it creates
        /// are rebuilt.
        /// </summary>
        private IdBinding<IZoneSender> iZoneSenderBinding;
        private Binding<IZoneReceiver> iZoneReceiverBinding;
        private VolumeViewDialog iVolumeView;
        private ILabelControl iVolumeLabel;

        public VolumeButtonWidget(AppTab aAppTab, ePopoverDirection aPopoverDirection, bool aShowHeader, string aIndicatorCssClass)
        {
            iContainer = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("common-link header-widget-icon-volume right");
            iVolumeLabel = aAppTab.TabHandler.Handler.CreateLabel(string.Empty).WithClass("header-widget-icon icon-Volume");
            iContainer.Add(iVolumeLabel);
            iBadge = aAppTab.TabHandler.Handler.CreateLabel(string.Empty).WithClass("badge");
            // Starts disabled with the ohjdialog-disabled class. Only Bind enables it, and only
            // once HasVolume is true.
            iContainer.Disabled = true;
            iContainer.AddClass("ohjdialog-disabled");
            iContainer.Add(iBadge);
            // The dialog is given the container and is also added inside it, and it receives the
            // same room in SetRoom.
            iVolumeView = new VolumeViewDialog(aAppTab, iContainer, aPopoverDirection, aShowHeader, aIndicatorCssClass);
            iContainer.Add(iVolumeView);
        }

        public JDialog Dialog
        {
            get
            {
                return iVolumeView.Dialog;
            }
        }

        public IContainerControl Container
        {
            get
            {
                return iContainer;
            }
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        public void SetRoom(IRoomController aCurrentRoom)
        {
            // Everything from the previous room is released first: the controller-level bindings
            // through UnBind, then the zone bindings. This leaves no binding for the old room
            // attached.
            UnBind();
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

            // The dialog receives the room, including null, before this widget's own bindings are
            // made.
            iVolumeView.SetRoom(aCurrentRoom);

            if (aCurrentRoom != null)
            {
                iZoneSenderBinding = new IdBinding<IZoneSender>("QuickVolumeWidget.ZoneSender", aCurrentRoom.StandardRoom.ZoneSender, delegate(IZoneSender zone)
                {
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

                    // Rebuilt on every zone sender change, and the delegate captures that sender
                    // as zone.
                    iZoneReceiverBinding = new Binding<IZoneReceiver>(aCurrentRoom.StandardRoom.ZoneReceiver, delegate(IZoneReceiver zoneReceiver)
                    {
                        if (iHasListenersBinding != null)
                        {
                            iHasListenersBinding.Dispose();
                            iHasListenersBinding = null;
                        }

                        // If the receiver reports a sender of its own, that sender is used;
                        // otherwise the room's own sender is used. For example, a receiver with a
                        // non-null ZoneSender gets its HasListeners and volume controller from
                        // that sender.
                        var z = zone;
                        if (zoneReceiver.ZoneSender != null)
                        {
                            z = zoneReceiver.ZoneSender;
                        }

                        iHasListenersBinding = new IdBinding<bool>("QuickVolumeWidget.HasListeners", z.HasListeners, delegate(bool hasListeners)
                        {
                            this.UnBind();
                            // With listeners, volume comes from the zone's controller; with none,
                            // it comes from the room's own controller.
                            if (hasListeners)
                            {
                                iVolumeController = z.CreateVolumeController();
                            }
                            else
                            {
                                iVolumeController = aCurrentRoom.StandardRoom.CreateVolumeController();
                            }
                            this.Bind();
                        });
                    });
                });
            }
            else
            {
                // With no room the button is disabled, and UnBind has already cleared the badge.
                iContainer.Disabled = true;
                iContainer.AddClass("ohjdialog-disabled");
            }
        }

        private void Bind()
        {
            // Needs iVolumeController to be set. It is called only from the HasListeners callback,
            // right after a controller is created.
            iVolumeControlBinding = new Binding<bool>(iVolumeController.HasVolume, delegate(bool hasVolume)
            {
                // The Volume and Mute bindings are rebuilt each time HasVolume reports, so a false
                // after a true leaves neither attached.
                if (iVolumeBinding != null)
                {
                    iVolumeBinding.Dispose();
                    iVolumeBinding = null;
                }
                if (iMuteBinding != null)
                {
                    iMuteBinding.Dispose();
                    iMuteBinding = null;
                }

                if (hasVolume)
                {
                    iVolumeBinding = new Binding<uint>(iVolumeController.Volume, delegate(uint volume)
                    {
                        // The badge shows the raw number, so a volume of 35 becomes "35".
                        iBadge.Text = volume.ToString();
                    });
                    iMuteBinding = new Binding<bool>(iVolumeController.Mute, delegate(bool isMuted)
                    {
                        SetMute(isMuted);
                    });

                    iContainer.Disabled = false;
                    iContainer.RemoveClass("ohjdialog-disabled");
                }
                else
                {
                    iBadge.Text = string.Empty;
                    iContainer.Disabled = true;
                    iContainer.AddClass("ohjdialog-disabled");
                }
            });
        }

        public void UnBind()
        {
            if (iVolumeControlBinding != null)
            {
                iVolumeControlBinding.Dispose();
                iVolumeControlBinding = null;
            }
            if (iVolumeBinding != null)
            {
                iVolumeBinding.Dispose();
                iVolumeBinding = null;
            }
            if (iMuteBinding != null)
            {
                iMuteBinding.Dispose();
                iMuteBinding = null;
            }
            if (iVolumeController != null)
            {
                // Disposed after the bindings that read from it.
                iVolumeController.Dispose();
                iVolumeController = null;
            }
            iBadge.Text = string.Empty;
        }

        private void SetMute(bool aMuted)
        {
            // Swaps the two icon classes so that exactly one of icon-Volume and icon-Muted-volume
            // remains on the label.
            if (aMuted)
            {
                iVolumeLabel.AddClass("icon-Muted-volume");
                iVolumeLabel.RemoveClass("icon-Volume");
            }
            else
            {
                iVolumeLabel.AddClass("icon-Volume");
                iVolumeLabel.RemoveClass("icon-Muted-volume");
            }
        }

        public void Dispose()
        {
            // The zone chain is released before UnBind, so the controller is torn down after the
            // bindings that could create a replacement.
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
            this.UnBind();
            if (iVolumeView != null)
            {
                iVolumeView.Dispose();
                iVolumeView = null;
            }
        }
    }
}

/*
 * Renders one row of the room list: a standby toggle button, the room name, and a line naming the
 * rooms that listen to this room's zone sender. The constructor creates an info controller and
 * builds the control, which binds right away. The standby binding caches the room's state so that
 * a button click can send the opposite value. Whenever the zone sender changes, the listener
 * labels are rebuilt from scratch. Dispose unbinds everything, then disposes the container and the
 * info controller.
 */
using System;
using ohLog;
using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Widgets.RoomSelect
{
    public class RoomSelectItemWidget : IControl, IDisposable
    {
        TabHandlers iHandlers;

        JContainer iContainer;
        IStandardRoom iStandardRoom;
        IStandardRoomInfo iStandardRoomInfo;

        JButton iStandByButton;

        Binding<EStandby> iStandbyBinding;
        /// <summary>
        /// True for both standby and pending standby. The standby button sends the negation of this
        /// value.
        /// </summary>
        bool iStandby;
        IContainerControl iListenersContainer;

        Binding<IZoneSender> iSenderBinding;
        BindingOrdered<IStandardRoom> iListenersBinding;

        public RoomSelectItemWidget(AppTab aAppTab, IStandardRoom aStandardRoom)
        {
            iHandlers = aAppTab.TabHandler;

            iStandardRoom = aStandardRoom;
            // Owned by this row and disposed in Dispose.
            iStandardRoomInfo = aStandardRoom.CreateInfoController();

            CreateControl();
        }

        public void SetSelected(bool aSelected)
        {

        }

        protected IControl CreateControl()
        {
            iContainer = iHandlers.HandlerOhJ
                .CreateContainer()
                .WithClass(
                    "popup-list-playinfo-item common-link");

            IContainerControl containerTop = iHandlers.Handler
                .CreateContainer()
                .WithClass(
                    "widget-select-header clearfix");
            iStandByButton = iHandlers.HandlerOhJ
                .CreateButton(string.Empty)
                .WithClass(
                    "roomselect-widget-standby-button icon-On-Off common-link");
            containerTop.Add(iStandByButton);

            containerTop.Add(
                iHandlers.HandlerOhJ
                    .CreateLabel(iStandardRoom.Name)
                    .WithClass(
                        "roomselect-widget-text ellipsis"));

            iListenersContainer = iHandlers.Handler
                .CreateContainer()
                .WithClass(
                    "roomselect-widget-listeners common-text-disabled");
            containerTop.Add(iListenersContainer);

            iContainer.Add(containerTop);

            iStandByButton.Vclick += (s, e) =>
                {
                    // For example, with the state at KPendingStandby, iStandby is true, so a click
                    // calls SetStandby(false).
                    iStandardRoom.SetStandby(!iStandby);
                };

            Bind();
            return iContainer;
        }

        public JContainer Container
        {
            get { return iContainer; }
        }

        public string Id
        {
            get
            {
                return iContainer.Id;
            }
        }

        public void Dispose()
        {
            Unbind();
            iContainer.Dispose();
            iStandardRoomInfo.Dispose();
        }

        void Bind()
        {
            // Unbinding first keeps a repeated Bind from leaving the old bindings alive.
            Unbind();

            iStandbyBinding = new Binding<EStandby>(iStandardRoom.Standby, standby =>
            {
                // Pending standby counts as standby, so the button greys out as soon as the
                // request is pending.
                iStandby = (standby == EStandby.KStandby || standby == EStandby.KPendingStandby);
                if (iStandby)
                {
                    iStandByButton.AddClass("common-text-disabled");
                }
                else
                {
                    iStandByButton.RemoveClass("common-text-disabled");
                }
            });

            // Each new sender disposes the previous listeners binding and clears the old labels.
            // It then binds a fresh inner container to that sender's listeners, adding one name
            // label per listening room.
            iSenderBinding = new Binding<IZoneSender>(
                iStandardRoom.ZoneSender,
                aSender =>
                {
                    if (iListenersBinding != null)
                    {
                        iListenersBinding.Dispose();
                    }

                    // Without Clear, the labels from the previous sender would stay next to the
                    // new ones.
                    iListenersContainer.Clear();
                    IContainerControl listenersCollectionContainer = iHandlers.Handler.CreateContainer();
                    iListenersContainer.Add(listenersCollectionContainer);

                    iListenersBinding = new BindingOrdered<IStandardRoom>(
                        aSender.Listeners,
                        listenersCollectionContainer,
                        aStandardRoom => iHandlers.Handler.CreateLabel(aStandardRoom.Name));
                });
        }

        /// <summary>
        /// Releases the listeners binding before the sender binding that created it. Each binding
        /// is null-checked, so repeated calls are harmless.
        /// </summary>
        void Unbind()
        {
            if (iStandbyBinding != null)
            {
                iStandbyBinding.Dispose();
                iStandbyBinding = null;
            }

            if (iListenersBinding != null)
            {
                iListenersBinding.Dispose();
                iListenersBinding = null;
            }

            if (iSenderBinding != null)
            {
                iSenderBinding.Dispose();
                iSenderBinding = null;
            }
        }
    }
}

/*
 * Shows one receiver room as a checkable row that can be switched on or off as a listener of a
 * fixed sender room. The constructor only subscribes to the receiver's ZoneReceiver and the
 * sender's ZoneSender. The visible control is built later, when the receiver's ItemOpen arrives,
 * so Id and Dispose rely on that having happened. When the sender opens, the widget watches the
 * sender's ordered Listeners list. OrderedAdd and OrderedRemove for the receiver room then settle
 * the checkbox to ON or OFF. A click shows a spinner (PENDING) and sends a listen or stop request.
 * The spinner stays until the listener list reports the change.
 */
using System;
using Peldevio.KazooLib.Lib;
using CyreTro.Os.App;
using CyreTro.Org;

namespace Peldevio.KazooLib.Widgets
{
    public class ZoneItemWidget : IControl, IWatcher<IZoneSender>, IWatcher<IZoneReceiver>, IOrderedWatcher<IStandardRoom>
    {
        public ZoneItemWidget(AppTab aAppTab, IStandardRoom aSenderRoom, IStandardRoom aReceiverRoom)
        {
            iHandlers = aAppTab.TabHandler;
            iSenderRoom = aSenderRoom;
            iReceiverRoom = aReceiverRoom;
            iReceiverRoom.ZoneReceiver.AddWatcher(this);
            iSenderRoom.ZoneSender.AddWatcher(this);
        }

        /// <summary>
        /// Called from ItemOpen of the zone receiver; it assigns every UI field that CheckedState
        /// and Dispose use.
        /// </summary>
        private JContainer CreateControl(IZoneReceiver aValue)
        {
            iContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass("zone-item-widget common-link");
            iCheckbox = iHandlers.HandlerOhJ.CreateLabel(String.Empty).WithClass("widget-select-checkbox icon-Checkbox");
            // The spinner sits in its own container that takes the checkbox's slot, and PENDING
            // shows it in place of the checkbox.
            iPendingImage = iHandlers.Handler.CreateContainer().WithClass("widget-select-checkbox");
            iSpinnerWidget = new SpinnerWidget(iHandlers, "spinner-sm", false);
            iPendingImage.Add(iSpinnerWidget);
            iPendingImage.Visible = false;
            iContainer.Add(iCheckbox);
            iContainer.Add(iPendingImage);
            JContainer labelContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass("zone-item-widget-room");
            labelContainer.Add(iHandlers.HandlerOhJ.CreateLabel(iReceiverRoom.Name).WithClass("zone-item-widget-header"));
            iContainer.Add(labelContainer);

            // The binding keeps a "Listening to …" subheader in sync whenever the receiver's zone
            // state changes.
            iBindingZoneReceiver = new Binding<IZoneReceiver>(iReceiverRoom.ZoneReceiver, (IZoneReceiver zoneReceiver) =>
            {
                // Only listening to a different sender gets a subheader; listening to this
                // widget's own sender is shown by the checkbox instead.
                if (zoneReceiver.ZoneSender != null && zoneReceiver.ZoneSender.Room != iSenderRoom)
                {
                    // Each update reaching this branch replaces any earlier label with a new one.
                    if (iListeningToLabel != null)
                    {
                        Helper.FindAndRemoveChild(labelContainer, iListeningToLabel);
                    }
                    iListeningToLabel = iHandlers.HandlerOhJ.CreateLabel("Listening to " + iReceiverRoom.ZoneReceiver.Value.ZoneSender.Room.Name).WithClass("zone-item-widget-subheader");
                    labelContainer.Add(iListeningToLabel);
                    labelContainer.AddClass("zone-item-widget-listening");
                }
                else
                {
                    // Clears the subheader and the listening style when the receiver listens to
                    // nothing or to this sender. This is a no-op if no label was shown.
                    if (iListeningToLabel != null)
                    {
                        Helper.FindAndRemoveChild(labelContainer, iListeningToLabel);
                        iListeningToLabel = null;
                        labelContainer.RemoveClass("zone-item-widget-listening");
                    }
                }
            });
            // The row is visible only while the receiver is enabled; ItemUpdate keeps this current
            // afterwards.
            iContainer.Visible = aValue.Enabled;
            // The click reads the old state before setting PENDING. OFF sends ListenTo, and ON
            // stops the receiver room. A click while already PENDING matches no case, so no second
            // request is sent and the state stays PENDING.
            iContainer.Vclick += (object s, EventArgs e) =>
            {
                State state = this.CheckedState;
                this.CheckedState = State.PENDING;
                switch (state)
                {
                    case State.OFF:
                        iReceiverRoom.ListenTo(iSenderRoom);
                        break;
                    case State.ON:
                        Helper.StopRoom(iHandlers.Handler.WatchableThread, iReceiverRoom);
                        break;
                }
            };
            // The row starts unchecked; only an OrderedAdd for the receiver room turns it ON.
            this.CheckedState = State.OFF;
            return iContainer;
        }
        /// <summary>
        /// Setting the state updates both the CSS classes and the checkbox or spinner visibility.
        /// For example, OFF → click → PENDING (spinner shown) → OrderedAdd → ON, which shows the
        /// checkbox again with the selected icon.
        /// </summary>
        State CheckedState
        {
            get
            {
                return iCheckedState;
            }
            set
            {
                // Any non-pending value restores the checkbox if a previous PENDING hid it.
                if (!iCheckbox.Visible && value != State.PENDING)
                {
                    iPendingImage.Visible = false;
                    iCheckbox.Visible = true;
                }
                if (value == State.ON)
                {
                    iContainer.AddClass("common-text-active");
                    iCheckbox.AddClass("icon-Checkbox-selected");
                    iCheckbox.RemoveClass("icon-Checkbox");
                }
                else if (value == State.OFF)
                {
                    iContainer.RemoveClass("common-text-active");
                    iCheckbox.AddClass("icon-Checkbox");
                    iCheckbox.RemoveClass("icon-Checkbox-selected");
                }
                else if (value == State.PENDING)
                {
                    iPendingImage.Visible = true;
                    iCheckbox.Visible = false;
                }
                iCheckedState = value;
            }
        }
        #region IWatcher<IZoneSender> Members

        /// <summary>
        /// Listener-list subscriptions follow the sender's value, so membership changes of this
        /// sender drive the checkbox.
        /// </summary>
        public void ItemClose(string aId, IZoneSender aValue)
        {
            aValue.Listeners.RemoveWatcher(this);
        }

        public void ItemOpen(string aId, IZoneSender aValue)
        {
            aValue.Listeners.AddWatcher(this);
        }

        /// <summary>
        /// When the sender value is replaced, the subscription moves from the old value's Listeners
        /// to the new one, so only the current sender is watched.
        /// </summary>
        public void ItemUpdate(string aId, IZoneSender aValue, IZoneSender aPrevious)
        {
            if(aValue != aPrevious)
            {
                aPrevious.Listeners.RemoveWatcher(this);
                aValue.Listeners.AddWatcher(this);
            }
        }

        #endregion

        #region IWatcher<IZoneReceiver> Members

        public void ItemOpen(string aId, IZoneReceiver aValue)
        {
            // The first receiver notification builds the control; until then iContainer and
            // iCheckbox are null.
            iContainer = CreateControl(aValue);
        }

        public void ItemUpdate(string aId, IZoneReceiver aValue, IZoneReceiver aPrevious)
        {
            iContainer.Visible = aValue.Enabled;
        }

        public void ItemClose(string aId, IZoneReceiver aValue)
        {
        }

        #endregion

        #region IOrderedWatcher<IStandardRoom> Members

        /// <summary>
        /// Any room joining the sender's listener list other than this widget's receiver is
        /// ignored.
        /// </summary>
        public void OrderedAdd(IStandardRoom aItem, uint aIndex)
        {
            if (aItem == iReceiverRoom)
            {
                CheckedState = State.ON;
            }
        }

        public void OrderedClose()
        {
        }

        public void OrderedInitialised()
        {
        }

        public void OrderedMove(IStandardRoom aItem, uint aFrom, uint aTo)
        {
        }

        public void OrderedOpen()
        {
        }

        /// <summary>
        /// The receiver leaving the listener list turns the row OFF, which also clears a pending
        /// spinner.
        /// </summary>
        public void OrderedRemove(IStandardRoom aItem, uint aIndex)
        {
            if (aItem == iReceiverRoom)
            {
                CheckedState = State.OFF;
            }
        }
        #endregion

        #region IControl Members

        public string Id
        {
            get
            {
                return iContainer.Id;
            }
        }

        #endregion
      
        #region IDisposable Members

        /// <summary>
        /// Unsubscribes from both rooms before releasing the binding and the control built in
        /// CreateControl.
        /// </summary>
        public void Dispose()
        {
            iReceiverRoom.ZoneReceiver.RemoveWatcher(this);
            iSenderRoom.ZoneSender.RemoveWatcher(this);
            iBindingZoneReceiver.Dispose();
            iContainer.Dispose();
        }

        #endregion
        #region Fields

        TabHandlers iHandlers;
        JContainer iContainer;
        IStandardRoom iSenderRoom;
        IStandardRoom iReceiverRoom;
        ILabelControl iCheckbox;
        State iCheckedState;
        IContainerControl iPendingImage;
        SpinnerWidget iSpinnerWidget;
        Binding<IZoneReceiver> iBindingZoneReceiver;
        JLabel iListeningToLabel;
        #endregion
    }
}

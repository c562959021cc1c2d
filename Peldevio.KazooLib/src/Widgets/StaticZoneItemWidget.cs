/*
 * A selectable row for a room's zone receiver, made of a checkbox icon, a hidden spinner and the
 * room name. A click swaps the checkbox for the spinner, raises Selected with the room and marks
 * the state PENDING. The owner later calls ToggleCheckbox with the outcome, which brings the
 * checkbox back and sets its icon. The controls are built in CreateControl for the WatcherControl
 * base, which the constructor opens, and a change of receiver value does not update them.
 */
using System;

using CyreTro.Os.App;
using CyreTro.Av.KazooRemote.Model;

namespace Peldevio.KazooLib.Widgets
{
    public class StaticZoneItemWidget : WatcherControl<IZoneReceiver>
    {
        private readonly TabHandlers iHandlers;
        private CyreTro.Org.JContainer iContainer;
        private readonly IStandardRoom iStandardRoom;
        private ILabelControl iCheckbox;
        private State iChecked;
        private SpinnerWidget iPendingImage;

        public event EventHandler<StandardRoomEventArgs> Selected;

        public StaticZoneItemWidget(Lib.AppTab aAppTab, IStandardRoom aStandardRoom)
            : base(aStandardRoom.ZoneReceiver)
        {
            iHandlers = aAppTab.TabHandler;
            iStandardRoom = aStandardRoom;
            // The fields are set before Open, so they are available if Open builds the control.
            this.Open();
        }

        protected override IControl CreateControl(IZoneReceiver aValue)
        {
            // Each build starts unchecked, whatever aValue holds.
            iChecked = State.OFF;
            iContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass("popup-list-playinfo-item common-link");
            iCheckbox = iHandlers.HandlerOhJ.CreateLabel(String.Empty).WithClass("widget-select-checkbox icon-Checkbox");

            iPendingImage = new SpinnerWidget(iHandlers, "static-spinner spinner-sm", false);
            iPendingImage.Visible = false;

            iContainer.Add(iCheckbox);
            iContainer.Add(iPendingImage);
            iContainer.Add(iHandlers.HandlerOhJ.CreateLabel(iStandardRoom.Name).WithClass("widget-select-header zone-widget-select-header ellipsis"));
                
            iContainer.Vclick += (s, e) =>
            {
                iPendingImage.Visible = true;
                iCheckbox.Visible = false;
                if(Selected != null)
                {
                    Selected(this, new StandardRoomEventArgs { Room = iStandardRoom });
                }
                // This is set after Selected handlers run. A state given to ToggleCheckbox from
                // inside a handler is replaced here by PENDING, though the icon it set stays.
                iChecked = State.PENDING;
            };
            return iContainer;
        }

        protected override void UpdateControl(IZoneReceiver aValue, IZoneReceiver aPrevious)
        {
             //no direct update
        }

        /// <summary>
        /// Any state other than ON or OFF, such as PENDING, leaves the icon classes unchanged but
        /// is still stored.
        /// </summary>
        public void ToggleCheckbox(State aChecked)
        {
            //if not visible we've just toggled from pending state
            if(!iCheckbox.Visible)
            {
                // Only a click hides the checkbox, so this undoes that swap.
                iPendingImage.Visible = false;
                iCheckbox.Visible = true;
            }

            if(aChecked == State.ON)
            {
                iCheckbox.AddClass("icon-Checkbox-selected");
                iCheckbox.RemoveClass("icon-Checkbox");
            }
            else if(aChecked == State.OFF)
            {
                iCheckbox.AddClass("icon-Checkbox");
                iCheckbox.RemoveClass("icon-Checkbox-selected");
            }
            iChecked = aChecked;
        }

        public State Checked
        {
            get
            {
                return iChecked;
            }
        }
         
     }
}

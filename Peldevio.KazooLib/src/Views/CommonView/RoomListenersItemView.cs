/*
 * Builds one clickable tile for a room that listens to a zone. The tile is a container holding the
 * room's name label and a hidden spinner. For any room other than the master, an unlink icon is
 * added, and a click hides the icon, shows the spinner and stops that room through
 * Lib.Helper.StopRoom on the handler's watchable thread. The master room's tile gets plain text
 * styling and no click handler.
 */
using System;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Views.CommonView
{
    public class RoomListenersItemView : IControl
    {
        private readonly TabHandlers iHandlers;
        private readonly IStandardRoom iMasterStandardRoom;
        private readonly IStandardRoom iStandardRoom;
        private CyreTro.Org.JButtonContainer iContainer;

        public RoomListenersItemView(Lib.AppTab aAppTab, IStandardRoom aMasterStandardRoom, IStandardRoom aStandardRoom)
        {
            this.iHandlers = aAppTab.TabHandler;
            this.iMasterStandardRoom = aMasterStandardRoom;
            this.iStandardRoom = aStandardRoom;
            this.CreateControls();
        }

        protected void CreateControls()
        {
        
             this.iContainer = iHandlers.HandlerOhJ.CreateButtonContainer().WithClass("common-raised-button common-link common-tile");
             this.iContainer.Add(iHandlers.Handler.CreateLabel(this.iStandardRoom.Name));

             var unlinkButton = iHandlers.Handler.CreateLabel(String.Empty).WithClass("roomselect-widget-group-button icon-Link-Broken");
             var pendingImage = new Widgets.SpinnerWidget(iHandlers, "spinner-sm pull-right", false);
             pendingImage.Visible = false;
             this.iContainer.Add(pendingImage);

             //not the master
             if(iMasterStandardRoom != iStandardRoom)
             {
                 this.iContainer.Add(unlinkButton);
                 this.iContainer.Vclick += (s, e) =>
                 { 
                   // The spinner then stays shown and the icon hidden for the life of this tile,
                   // because this class never switches them back.
                   unlinkButton.Visible = false;
                   pendingImage.Visible = true;
                   Lib.Helper.StopRoom(iHandlers.Handler.WatchableThread, iStandardRoom);
                 };
                // Returning here skips the restyling below, so non-master tiles keep the link
                // class.
                return;
             }
             
            // The master room has no unlink action, so its tile drops the link styling and reads
            // as plain text.
            this.iContainer.AddClass("common-text");
            this.iContainer.RemoveClass("common-link");  
        }

        //IControl
        public string Id { get { return this.iContainer.Id; } }
        public void Dispose()
        {
            this.iContainer.Dispose();
        }
        
    }
}

/*
 * Displays the current room's unconfigured external inputs as a column of preset tiles, or a
 * "Searching for room..." placeholder while no room is set. SetRoom stores the room and calls
 * Refresh, which first removes the previous view and snapshot provider and then rebuilds them. The
 * class is itself the snapshot source: its Snapshot property hands the room's
 * External.Unconfigured watchable to SnapshotProviderPreset. The scroll position is restored from
 * the external settings and written back to them.
 */
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib.ContentData;
using Peldevio.KazooLib.Views.MediaView.ContentView;
using Peldevio.KazooLib.Views.ContentItemView;
using CyreTro.Av.KazooRemote.Model;

namespace Peldevio.KazooLib.Views
{
    public class ExternalView : SourceView, IMediaPresetSnapshotProvider
    {
        private IRoomController iCurrentRoom;
        private ITopologyNetwork iNetwork;
        private SnapshotProviderPreset iDataMediaPreset;
        private AppTab iAppTab;
        private ViewColumnLayout<IMediaPreset> iView;

        public ExternalView(AppTab aAppTab)
        {
            iAppTab = aAppTab;
            iContainer = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("full-height common-background view-content-tile");
            iContainer.Visible = false;
            iNetwork = aAppTab.Network;
        }

        public override void Refresh()
        {           
            RemoveBindings();

            if (iCurrentRoom != null)
            {
                // This view is passed as the provider's snapshot source, and its Snapshot getter
                // needs iCurrentRoom, which is non-null on this path.
                iDataMediaPreset = new SnapshotProviderPreset(iCurrentRoom.External.Enabled, this);
                
                iView = new ViewColumnLayout<IMediaPreset>(iAppTab, iDataMediaPreset,
                    preset =>
                    {
                        var itemView = new ContentItemMenuTileViewPreset(iAppTab,  Config.kBlankItemIcon, Helper.GetInputIcon(iAppTab.Network, preset), iNetwork, preset, false, true, true);
                        return itemView;
                    }, "No unconfigured inputs", "Unconfigured inputs not available", () => {}, iAppTab.Settings.ExternalSettings.Settings.Value.ScrollerPosition,
                     (aScrollerPosition) => 
                     {
                        // The position is saved only while the view is visible, so scroll events
                        // from a hidden container do not overwrite the stored position.
                        if (iContainer.Visible)
                        {
                            iAppTab.Settings.ExternalSettings.Update(new ScrollSettings { ScrollerPosition = aScrollerPosition });
                        }
                     } );
                    iContainer.Add(iView);

                    // Returning here skips the placeholder added below.
                    return;
            }
            iContainer.Add(new NoDataWidget(iAppTab.TabHandler, "Searching for room..."));
        }

       
        //IRoomSelector
        public void SetRoom(IRoomController aCurrentRoom)
        {
            iCurrentRoom = aCurrentRoom;
            Refresh();
        }


        /// <summary>
        /// Reads iCurrentRoom without a null check. Refresh only creates the provider that uses
        /// this property once a room is set.
        /// </summary>
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot
        {
            get
            {
                return iCurrentRoom.External.Unconfigured; 
            }
        }


        /// <summary>
        /// Runs on every Refresh and on Dispose. The null check lets it run when nothing was bound.
        /// </summary>
        private void RemoveBindings()
        {
            iContainer.Clear();
            iView = null;

            if (iDataMediaPreset != null)
            {
                iDataMediaPreset.Unbind();
                iDataMediaPreset = null;
            }
        }

        //IControl
        public override void Dispose()
        {
            RemoveBindings();
            base.Dispose();
        }
    }
}

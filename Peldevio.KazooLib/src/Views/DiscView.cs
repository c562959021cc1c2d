/*
 * Shows the current room's disc presets as a column of tiles, or a "Searching for room..."
 * placeholder while no room is set. SetRoom stores the room and calls Refresh. Refresh first tears
 * down the previous layout and preset provider through RemoveBindings, then builds a
 * SnapshotProviderPreset that reads this view's Snapshot property and a ViewColumnLayout bound to
 * that provider. The saved scroll position is read from the disc settings when the layout is built
 * and written back from the layout's scroll callback.
 */
using System;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Lib.ContentData;
using Peldevio.KazooLib.Views.ContentItemView;
using Peldevio.KazooLib.Views.MediaView.ContentView;
using Peldevio.KazooLib.Widgets;
using CyreTro.Os.App;
using CyreTro.Org;

namespace Peldevio.KazooLib.Views
{
    public class DiscView : SourceView, IMediaPresetSnapshotProvider
    {
        private IRoomController iCurrentRoom;
        private ITopologyNetwork iNetwork;
        private SnapshotProviderPreset iDataMediaPreset;
        private AppTab iAppTab;
        private ViewColumnLayout<IMediaPreset> iView;

        public DiscView(AppTab aAppTab)
        {
            iAppTab = aAppTab;

            iContainer = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("full-height view-disc");
            iContainer.Visible = false;

            iNetwork = aAppTab.Network;

            iContainer.Init();
        }

        public override void Refresh()
        {
            // Remove bindings
            RemoveBindings();

            if (iCurrentRoom != null)
            {
                // The provider is handed this view as its snapshot source, so it reads Snapshot
                // below, which goes through iCurrentRoom; that is why it is only created when a
                // room exists.
                iDataMediaPreset = new SnapshotProviderPreset(iCurrentRoom.Disc.Enabled, this);
                iView = new ViewColumnLayout<IMediaPreset>(
                    iAppTab, 
                    iDataMediaPreset, 
                    preset =>
                    {
                        // Artwork falls back to an empty string when the artwork tag or its value
                        // is null, so the tile never receives null.
                        var artwork = string.Empty;

                        if (preset.Metadata[iNetwork.TagManager.Audio.Artwork] != null && 
                            preset.Metadata[iNetwork.TagManager.Audio.Artwork].Value != null)
                            artwork = preset.Metadata[iNetwork.TagManager.Audio.Artwork].Value;

                        return
                            new ContentItemMenuTileViewPreset(iAppTab, String.Empty, artwork, iNetwork,
                                                              preset, false, true, true);
                    }, 
                    "No disc found", 
                    "Disc not available",
                                                
                                                ()=>{},
                                                iAppTab.Settings.DiscSettings.Settings.Value.ScrollerPosition,
                                                aScrollerPosition =>
                                                    {
                                                        // Positions are saved only while the container is
                                                        // visible, so scroll events on a hidden view leave
                                                        // the stored setting alone.
                                                        if (iContainer.Visible)
                                                            iAppTab.Settings.DiscSettings.Update(new ScrollSettings { ScrollerPosition = aScrollerPosition });
                                                    }
                    );
                iContainer.Add(iView);
            }
            else
            {
                // The placeholder lives in the same container and is removed by the next Refresh
                // when RemoveBindings clears it.
                iContainer.Add(new NoDataWidget(iAppTab.TabHandler, "Searching for room..."));
            }
            
        }

        public void SetRoom(IRoomController aCurrentRoom)
        {
            iCurrentRoom = aCurrentRoom;
            Refresh();
        }

        private void RemoveBindings()
        {
            // Clearing the container first drops the old layout or placeholder, so repeated
            // Refresh calls never stack content.
            iContainer.Clear();
            iView = null;

            if (iDataMediaPreset != null)
            {
                iDataMediaPreset.Unbind();
            }
            
            // Reset to null
            iDataMediaPreset = null;
        }

        public override void Dispose()
        {
            // Unbinding happens before the base disposal so the preset provider is released while
            // the container still exists.
            RemoveBindings();
            base.Dispose();
        }

        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot
        {
            // Dereferences iCurrentRoom, so it is only valid once a room has been set.
            get { return iCurrentRoom.Disc.Snapshot; }
        }
    }
}

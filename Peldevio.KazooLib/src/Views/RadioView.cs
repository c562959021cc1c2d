/*
 * The radio tab's view. It owns a full-height container that starts hidden. Each Refresh clears
 * the container and rebuilds it. With a room set, it builds a column layout of preset tiles fed by
 * a snapshot provider. With no room, it shows a "Searching for room..." widget. The view passes
 * itself to that provider as the snapshot source, and the Snapshot property hands back the current
 * room's radio snapshot. SetRoom stores the room and rebuilds. RemoveBindings runs before every
 * rebuild and on dispose, clearing the container and unbinding the provider.
 */
using System;
using CyreTro.Os.App;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Views.ContentItemView;
using Peldevio.KazooLib.Views.MediaView.ContentView;

namespace Peldevio.KazooLib.Views
{
    public class RadioView : SourceView, Lib.ContentData.IMediaPresetSnapshotProvider
    {
        /// <summary>
        /// Null until SetRoom is given a room. Refresh chooses between the layout and the
        /// placeholder on this field.
        /// </summary>
        private IRoomController iCurrentRoom;
        private ITopologyNetwork iNetwork;
        private Lib.ContentData.SnapshotProviderPreset iDataMediaPreset;
        private AppTab iAppTab;
        private ViewColumnLayout<IMediaPreset> iView;

        public RadioView(AppTab aAppTab)
        {
            // avoid flicker between full tile and list mode during tab switching
            iAppTab = aAppTab;
            iContainer = iAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("full-height common-background view-content-tile view-radio");
            iContainer.Visible = false;

            iNetwork = aAppTab.Network;
        }

        public override void Refresh()
        {
            RemoveBindings();

            if (iCurrentRoom != null)
            {
                // The provider gets the room's Radio.Enabled watchable and this view as the
                // snapshot source. It is unbound again in RemoveBindings.
                iDataMediaPreset = new Lib.ContentData.SnapshotProviderPreset(iCurrentRoom.Radio.Enabled, this);
                iView = new ViewColumnLayout<IMediaPreset>(
                    iAppTab,
                    iDataMediaPreset,
                    preset =>
                    {
                        // Stays empty when the artwork tag is missing or its value is null. The
                        // tile then hides its icon, because it shows one only for a non-empty
                        // string.
                        string artwork = String.Empty;
                        if (preset.Metadata[iNetwork.TagManager.Audio.Artwork] != null &&
                            preset.Metadata[iNetwork.TagManager.Audio.Artwork].Value != null)
                        {
                            artwork = preset.Metadata[iNetwork.TagManager.Audio.Artwork].Value;
                        }
                        // Empty extra class, no banner, ellipsis on, icon allowed.
                        return new ContentItemMenuTileViewPreset(iAppTab, "", artwork, iNetwork, preset, false, true, true);
                    },
                    "No radio stations found",
                    "Radio stations not available",
                    () =>
                    {

                    },
                    iAppTab.Settings.RadioSettings.Settings.Value.ScrollerPosition,
                    aScrollerPosition =>
                    {
                        // Scroll changes are only saved while the container is visible. Positions
                        // reported while the tab is hidden do not overwrite the stored one.
                        if (iContainer.Visible)
                        {
                            iAppTab.Settings.RadioSettings.Update(new ScrollSettings() { ScrollerPosition = aScrollerPosition });
                        }
                    }
                );

                // Runs after RemoveBindings has cleared the container, so the container holds only
                // this layout.
                iContainer.Add(iView);
            }
            else
            {
                iContainer.Add(new Widgets.NoDataWidget(iAppTab.TabHandler, "Searching for room..."));
            }
        }

        /// <summary>
        /// Every call rebuilds, even with the same room. Passing null switches the view to the
        /// searching placeholder.
        /// </summary>
        public void SetRoom(IRoomController aCurrentRoom)
        {
            iCurrentRoom = aCurrentRoom;
            Refresh();
        }

        private void RemoveBindings()
        {
            // Clearing removes the old layout or placeholder before the provider is unbound. The
            // next Refresh then starts from an empty container.
            iContainer.Clear();
            iView = null;

            if (iDataMediaPreset != null)
            {
                iDataMediaPreset.Unbind();
                iDataMediaPreset = null;
            }
        }

        public override void Dispose()
        {
            RemoveBindings();

            base.Dispose();
        }

        /// <summary>
        /// Read by the SnapshotProviderPreset built in Refresh. That provider exists only while a
        /// non-null room was set at build time, and RemoveBindings unbinds it before any rebuild.
        /// </summary>
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot
        {
            get
            {
                return iCurrentRoom.Radio.Snapshot;
            }
        }
    }
}

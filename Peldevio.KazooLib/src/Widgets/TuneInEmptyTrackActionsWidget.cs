/*
 * Track-actions widget with nothing to act on: its CreateControls override builds no action
 * buttons, leaving an empty disclosure list and a top-level container that holds at most the
 * disclosure button.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Lib;


namespace Peldevio.KazooLib.Widgets
{
    public class TuneInEmptyTrackActionsWidget : TrackActionsWidget
    {
        public TuneInEmptyTrackActionsWidget(AppTab aAppTab, JScroller aParentScroller, IProxyMediaEndpoint aMediaEndpoint, IWatchable<IRoomController> aWatchableCurrentRoom, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager, bool aIncludeDisclosureButtonInTopLevelContainer, string aCssClass,
            Action aFavouritesToggled, Action<IMediaDatum> aShowDetailsView, Action aActionDisclosureShown, Action aActionCompleted)
            : base(aAppTab, aParentScroller, aMediaEndpoint, aWatchableCurrentRoom, aPlaylists, aFavouritesManager, aIncludeDisclosureButtonInTopLevelContainer, aCssClass, aFavouritesToggled, aShowDetailsView, aActionDisclosureShown, aActionCompleted)
        {}

        protected override void CreateControls()
        {
            // The list stays empty, so the disclosure menu gets no entries for this variant.
            iDisclosureButtons = new List<Func<TrackSingleButtonWidget>>();

            iTopLevelButtonsContainer = iAppTab.TabHandler.Handler.CreateContainer().WithClass("widget-track-actions-topcontainer");
            this.iContainer.Add(iTopLevelButtonsContainer);

            if(iIncludeDisclosureButtonInTopLevelContainer)
            {
                // This override never assigns iDisclosureButton, so whatever the field holds when
                // CreateControls runs is what gets added here.
                iTopLevelButtonsContainer.Add(iDisclosureButton);
            }
        }
    }
}

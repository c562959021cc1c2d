/*
 * Picks which TuneIn track-actions widget to build. Each of the three static methods passes its
 * twelve arguments unchanged, and in the same order, to the constructor of one subclass. It
 * returns that widget typed as the base TrackActionsWidget, so callers choose the variant by
 * calling the matching method and then use the result only through the base type. The empty
 * variant builds no action buttons, the station variant offers play and favourite actions, and the
 * program variant offers play, queue, add-to and favourite actions.
 */
using System;
using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Lib;


namespace Peldevio.KazooLib.Widgets
{
    public static class TrackActionsWidgetFactory
    {
        /// <summary>
        /// Returns a widget whose controls are a top-level container and, only when
        /// aIncludeDisclosureButtonInTopLevelContainer is true, the disclosure button; no play or
        /// favourite buttons are created for it.
        /// </summary>
        public static TrackActionsWidget CreateEmptyWidget(AppTab aAppTab, JScroller aParentScroller, IProxyMediaEndpoint aMediaEndpoint, IWatchable<IRoomController> aWatchableCurrentRoom, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager, bool aIncludeDisclosureButtonInTopLevelContainer, string aCssClass,
            Action aFavouritesToggled, Action<IMediaDatum> aShowDetailsView, Action aActionDisclosureShown, Action aActionCompleted)
        {
            return new TuneInEmptyTrackActionsWidget(aAppTab, aParentScroller, aMediaEndpoint, aWatchableCurrentRoom, aPlaylists, aFavouritesManager, aIncludeDisclosureButtonInTopLevelContainer, aCssClass, aFavouritesToggled, aShowDetailsView, aActionDisclosureShown, aActionCompleted);
        }

        /// <summary>
        /// Returns the station variant, whose favourite and disclosure buttons are rebuilt every
        /// time media datums are set on it.
        /// </summary>
        public static TrackActionsWidget CreateStationtWidget(AppTab aAppTab, JScroller aParentScroller, IProxyMediaEndpoint aMediaEndpoint, IWatchable<IRoomController> aWatchableCurrentRoom, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager, bool aIncludeDisclosureButtonInTopLevelContainer, string aCssClass,
            Action aFavouritesToggled, Action<IMediaDatum> aShowDetailsView, Action aActionDisclosureShown, Action aActionCompleted)
        {
            return new TuneInStationTrackActionsWidget(aAppTab, aParentScroller, aMediaEndpoint, aWatchableCurrentRoom, aPlaylists, aFavouritesManager, aIncludeDisclosureButtonInTopLevelContainer, aCssClass, aFavouritesToggled, aShowDetailsView, aActionDisclosureShown, aActionCompleted);
        }

        /// <summary>
        /// Returns the program variant, which disables its top-level play buttons when the single
        /// datum's playlist-type tag parses as false.
        /// </summary>
        public static TrackActionsWidget CreateProgamtWidget(AppTab aAppTab, JScroller aParentScroller, IProxyMediaEndpoint aMediaEndpoint, IWatchable<IRoomController> aWatchableCurrentRoom, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager, bool aIncludeDisclosureButtonInTopLevelContainer, string aCssClass,
            Action aFavouritesToggled, Action<IMediaDatum> aShowDetailsView, Action aActionDisclosureShown, Action aActionCompleted)
        {
            return new TuneInProgramTrackActionsWidget(aAppTab, aParentScroller, aMediaEndpoint, aWatchableCurrentRoom, aPlaylists, aFavouritesManager, aIncludeDisclosureButtonInTopLevelContainer, aCssClass, aFavouritesToggled, aShowDetailsView, aActionDisclosureShown, aActionCompleted);
        }
    }
}

/*
 * Builds and refreshes one row of a track list: a container with an optional track number and
 * artwork, a title, album, artist and parent-tag link cells, a favourite badge, a quality badge
 * and a hidden track-actions widget. The constructor stores its collaborators and builds every
 * control once. SetValue then fills the controls from one media datum and decides which cells
 * show. Clicking the row selects or deselects it through the shared selection manager. Select and
 * Deselect swap the info cells for the action buttons, and the iHas…Column flags carry each cell's
 * visibility across that swap.
 */
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;
using CyreTro.Org;
using CyreTro.Os;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;

namespace Peldevio.KazooLib.Views.ContentItemView
{
    public class TrackWidget : ITrackWidget, IControl, IDisposable, ISelectableListItem
    {
        /// <summary>
        /// Artwork size passed to Helper.GetArtwork when SetValue resolves the preview image URI.
        /// </summary>
        const uint kImageSize = 60;

        private readonly IMediaEndpointFavouritesManager iFavouritesManager;
        private readonly DisposeHandler iDisposeHandler;
        private readonly ISearcher iSearcher;
        private readonly IPlaylistsController iPlaylists;
        private readonly JScroller iParentScroller;
        private JContainer iContainer;
        private IMediaDatum iMediaDatum;
        /// <summary>
        /// These flags are fixed at construction. The track number label and preview controls are
        /// created only when their flag is true and stay null otherwise, so SetValue tests the same
        /// flags before touching them.
        /// </summary>
        private bool iIncludeTrackDetails, iIncludeTrackNumber, iIncludePreview;
        private ILabelControl iQualityBadgeLabel, iTrackNumberLabel;
        private IObservableImageControl iPreviewImage;
        private ILabelControl iTrackTitleLabel;
        private ContentItemLinkView iArtistNameLinkView, iAlbumNameLinkView, iAdditionalCellLinkView;
        private AppTab iAppTab;
        /// <summary>
        /// iAdditionalCell and its link view exist only when a parent tag was given, so every use
        /// of them is guarded by a null check on iParentTag or on the cell.
        /// </summary>
        private IContainerControl iPreviewContainer, iAlbumCell, iArtistCell, iAdditionalCell;
        private IMediaDatum iParentMediaDatum;
        private ITag iParentTag;
        private IWatchable<IRoomController> iWatchableCurrentRoom;
        private TrackActionsWidget iTrackSelectedActionsWidget;
        private IContainerControl iQualityContainer;
        private IContainerControl iFavouritedBadgeContainer;
        private IProxyMediaEndpoint iProxyMediaEndpoint;
        /// <summary>
        /// Visibility each info cell had before ShowTrackActions hid it. HideTrackActions restores
        /// from these, and SetValue refreshes them after computing each cell.
        /// </summary>
        private bool iHasAlbumColumn;
        private bool iHasArtistColumn;
        private bool iHasAdditionalColumn;
        private readonly IListSelectionManager iSelectionManager;
        private readonly Action<IMediaDatum> iShowMetadata;

        /// <summary>
        /// Only stores the arguments and builds the controls. The row shows placeholder content
        /// until SetValue supplies a datum.
        /// </summary>
        public TrackWidget(AppTab aAppTab, IProxyMediaEndpoint aProxyMediaEndpoint, IWatchable<IRoomController> aWatchableCurrentRoom, bool aIncludeTrackDetails,
            bool aIncludeTrackNumber, bool aIncludePreview, ITag aParentTag, IMediaDatum aParentMediaDatum, ISearcher aSearcher, IListSelectionManager aSelectionManager,
            IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager, JScroller aParentScroller, Action<IMediaDatum> aShowMetadata) {
            iDisposeHandler = new DisposeHandler();
            this.iAppTab = aAppTab;
            this.iProxyMediaEndpoint = aProxyMediaEndpoint;
            this.iWatchableCurrentRoom = aWatchableCurrentRoom;
            this.iIncludeTrackDetails = aIncludeTrackDetails;
            this.iIncludeTrackNumber = aIncludeTrackNumber;
            this.iIncludePreview = aIncludePreview;
            this.iParentTag = aParentTag;
            this.iParentMediaDatum = aParentMediaDatum;
            this.iSearcher = aSearcher;
            this.iSelectionManager = aSelectionManager;
            this.iShowMetadata = aShowMetadata;
            this.iPlaylists = aPlaylists;
            this.iFavouritesManager = aFavouritesManager;
            this.iParentScroller = aParentScroller;

            // All controls must exist before SetValue, FitCells or the selection callbacks run,
            // since none of them create controls.
            CreateControls(aAppTab);
        }

        private void CreateControls(AppTab aAppTab) {
            iContainer = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("widget-track common-link " + (iIncludeTrackDetails ? "widget-track-full" : ""));

            if (iIncludeTrackNumber) {
                iTrackNumberLabel = aAppTab.TabHandler.Handler.CreateLabel(string.Empty).WithClass("widget-track-number");
                iContainer.Add(iTrackNumberLabel);
            }

            if (iIncludePreview) {
                iPreviewContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("view-list-item-image");
                iPreviewImage = iAppTab.ImageScheduler.CreateImage(Config.kDefaultAlbumImage);
                // On a failed load, the artwork is switched once to the error image. The check
                // against kDefaultErrorImage keeps a failing error image from retrying itself
                // forever, and empty URIs are ignored.
                iPreviewImage.Error += (s, e) => {
                    if (iPreviewImage.Uri != Config.kDefaultErrorImage && !string.IsNullOrEmpty(iPreviewImage.Uri)) {
                        CyreTro.Runner.Framework.UserLog.Instance.Write("TrackWidget failed artwork request: " + iPreviewImage.Uri);
                        iPreviewImage.Uri = Config.kDefaultErrorImage;
                    }
                };
                iPreviewContainer.Add(iPreviewImage);
                iContainer.Add(iPreviewContainer);
            }

            var trackDetails = aAppTab.TabHandler.Handler.CreateContainer().WithClass("widget-track-details");

            // Track title
            {
                var cell = aAppTab.TabHandler.Handler.CreateContainer();
                iTrackTitleLabel = aAppTab.TabHandler.Handler.CreateLabel("Track");
                cell.Add(iTrackTitleLabel);

                trackDetails.Add(cell);
            }

            // Add track details column
            iContainer.Add(trackDetails);

            // Album Column
            {
                iAlbumCell = aAppTab.TabHandler.Handler.CreateContainer().WithClass("widget-track-cell ellipsis");
                // The flag is true when the list is grouped by the album tag. A click on the link
                // starts an album search only if the endpoint supports search, and otherwise does
                // nothing.
                iAlbumNameLinkView = new ContentItemLinkView(iAppTab, iParentTag == iAppTab.Network.TagManager.Audio.Album, (string value) => {
                    if (iProxyMediaEndpoint.SupportsSearch()) {
                        iSearcher.Search(value, iAppTab.Network.TagManager.Audio.Album);
                    }
                });
                iAlbumCell.Add(iAlbumNameLinkView);
                iAlbumCell.Visible = false;
                iContainer.Add(iAlbumCell);
            }

            // Artist Column
            {
                iArtistCell = aAppTab.TabHandler.Handler.CreateContainer().WithClass("widget-track-cell ellipsis");
                // Same pattern as the album cell, but the flag and the search use the artist tag.
                iArtistNameLinkView = new ContentItemLinkView(iAppTab, iParentTag == iAppTab.Network.TagManager.Audio.Artist, (string value) => {
                    if (iProxyMediaEndpoint.SupportsSearch()) {
                        iSearcher.Search(value, iAppTab.Network.TagManager.Audio.Artist);
                    }
                });
                iArtistCell.Add(iArtistNameLinkView);
                iArtistCell.Visible = false;
                iContainer.Add(iArtistCell);
            }

            // Additional Column
            if (iParentTag != null) {
                // This cell shows the parent tag's own value. Its click searches on that tag, and
                // its link view is always built with the flag set to true.
                iAdditionalCell = aAppTab.TabHandler.Handler.CreateContainer().WithClass("widget-track-cell ellipsis");
                iAdditionalCellLinkView = new ContentItemLinkView(iAppTab, true, (string value) => {
                    if (iProxyMediaEndpoint.SupportsSearch()) {
                        iSearcher.Search(value, iParentTag);
                    }
                });
                iAdditionalCell.Add(iAdditionalCellLinkView);
                iAdditionalCell.Visible = false;
                iContainer.Add(iAdditionalCell);
            }

            // Favourites Column
            iFavouritedBadgeContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("widget-favourite-badge");
            // For the TuneIn service the badge is never attached to the row, although SetValue
            // still sets its visibility and classes.
            if (iProxyMediaEndpoint.Id != Services.TuneInService.kServiceId) {
                iContainer.Add(iFavouritedBadgeContainer);
            }

            // Quality-badge column
            iQualityContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("widget-track-quality");
            iQualityBadgeLabel = aAppTab.TabHandler.Handler.CreateLabel(string.Empty).WithClass("quality common-border-sm");
            iQualityContainer.Add(iQualityBadgeLabel);
            iContainer.Add(iQualityContainer);

            // Handed to the actions widget so it can clear this row's selection, which in turn
            // leads to HideTrackActions through Deselect.
            Action cancel = () => {
                if (iSelectionManager.IsSelected(this)) {
                    iSelectionManager.Deselect(this);
                }
            };
            iTrackSelectedActionsWidget = new TrackActionsWidget(iAppTab, iParentScroller, iProxyMediaEndpoint, iWatchableCurrentRoom, 
            iPlaylists, iFavouritesManager, false, "widget-track-track-actions", null, iShowMetadata, cancel, null);
            // Action buttons start hidden and appear only when the row is selected.
            iTrackSelectedActionsWidget.ToggleTopLevelButtonsVisibility(false);
            iContainer.Add(iTrackSelectedActionsWidget);

            // Show / hide track action handling
            iContainer.Vclick += (s, e) => {
                // toggle track controls
                if (iSelectionManager.IsSelected(this)) {
                    iSelectionManager.Deselect(this);
                }
                else {
                    // Selection goes through the manager rather than calling ShowTrackActions
                    // directly.
                    iSelectionManager.Select(this);
                }
            };
        }

        /// <summary>
        /// Counts the visible album, artist and additional cells and widens the only one if exactly
        /// one is visible. For example, with album hidden, artist shown and no parent tag, the
        /// count is 1 and the artist cell gets widget-track-doublecell. With zero or several
        /// visible cells, nothing changes.
        /// </summary>
        private void FitCells() {
            // if only one cell, expand some more
            int visibleCells = 0;
            IContainerControl cell = null;

            if (iAlbumCell.Visible) {
                cell = iAlbumCell;
                visibleCells++;
            }
            if (iArtistCell.Visible) {
                cell = iArtistCell;
                visibleCells++;
            }
            // The iParentTag test comes first so a row without a parent tag never reads the null
            // iAdditionalCell.
            if (iParentTag != null && iAdditionalCell.Visible) {
                cell = iAdditionalCell;
                visibleCells++;
            }

            if (visibleCells == 1) {
                cell.AddClass("widget-track-doublecell");
            }
        }

        /// <summary>
        /// Each cell's current visibility is saved before hiding it, so calling this on an
        /// unselected row records what SetValue computed. The quality and favourite badges are
        /// hidden without saving, because HideTrackActions recomputes them.
        /// </summary>
        private void ShowTrackActions() {
            iQualityContainer.Visible = false;
            iFavouritedBadgeContainer.Visible = false;
            if (iAlbumCell != null) {
                iHasAlbumColumn = iAlbumCell.Visible;
                iAlbumCell.Visible = false;
            }
            if (iArtistCell != null) {
                iHasArtistColumn = iArtistCell.Visible;
                iArtistCell.Visible = false;
            }
            if (iAdditionalCell != null) {
                iHasAdditionalColumn = iAdditionalCell.Visible;
                iAdditionalCell.Visible = false;
            }
            iContainer.AddClass("track-widget-action-active");
            iTrackSelectedActionsWidget.ToggleTopLevelButtonsVisibility(true);
        }

        /// <summary>
        /// Reverses ShowTrackActions. The quality container always comes back, and the favourite
        /// badge's visibility is recomputed from CanFavourite for the current datum rather than
        /// restored.
        /// </summary>
        private void HideTrackActions() {
            iContainer.RemoveClass("track-widget-action-active");
            iTrackSelectedActionsWidget.ToggleTopLevelButtonsVisibility(false);
            iQualityContainer.Visible = true;
            iFavouritedBadgeContainer.Visible = iFavouritesManager.CanFavourite(iMediaDatum);
            if (iAlbumCell != null) {
                iAlbumCell.Visible = iHasAlbumColumn;
            }
            if (iArtistCell != null) {
                iArtistCell.Visible = iHasArtistColumn;
            }
            if (iAdditionalCell != null) {
                iAdditionalCell.Visible = iHasAdditionalColumn;
            }
        }

        /// <summary>
        /// Fills the row in a fixed order: artist, album, track number, artwork, title, additional
        /// cell, badges and link styling. FitCells and the selection state come after all cell
        /// visibilities are known, and the TuneIn swap happens last. The actions widget gets the
        /// datum first so its actions target this track.
        /// </summary>
        public void SetValue(IMediaDatum aMediaDatum) {
            iMediaDatum = aMediaDatum;

            iTrackSelectedActionsWidget.SetMediaDatums(new List<IMediaDatum>() { aMediaDatum }, false);

            string artistName = Helper.GetTagValue(aMediaDatum[iAppTab.Network.TagManager.Audio.Artist]);
            // Without a parent datum the parent album artist is null, so the track counts as
            // having a different artist whenever its artist value is not null.
            string parentAlbumArtist = iParentMediaDatum != null ? Helper.GetTagValue(iParentMediaDatum[iAppTab.Network.TagManager.Audio.AlbumArtist]) : null;

            // Example: in an album view whose album artist equals the track's artist,
            // differentArtist is false, so the artist cell stays hidden unless
            // iIncludeTrackDetails is set.
            bool differentArtist = artistName != parentAlbumArtist;

            // Artist
            iArtistCell.Visible = false;
            if (iIncludeTrackDetails || differentArtist) {
                // only show artist column when different from album artist or when single track listing
                if (aMediaDatum[iAppTab.Network.TagManager.Audio.Artist] != null) {
                    var artist = aMediaDatum[iAppTab.Network.TagManager.Audio.Artist];
                    var artistValue = artist.Value;
                    if (artistValue != null) {
                        if (iParentTag == null) {
                            // Normal 
                            iArtistNameLinkView.SetValue(artistValue);
                        }
                        else {
                            // The flag is true only when the list is grouped by artist, the parent
                            // has an artist tag and the track's artist value equals the parent's.
                            // The track's artist tag is known to be non-null here, because the
                            // parent tag is then the artist tag checked above.
                            iArtistNameLinkView.SetValue(artistValue, iParentTag == iAppTab.Network.TagManager.Audio.Artist && iParentMediaDatum[iParentTag] != null && aMediaDatum[iParentTag].Value == iParentMediaDatum[iParentTag].Value);
                        }
                        iArtistCell.Visible = true;
                    }
                    else {
                        // no artist
                        iArtistCell.Visible = false;
                    }
                }
                else {
                    // no artist
                    iArtistCell.Visible = false;
                }
            }
            // Saved now so a later ShowTrackActions or HideTrackActions works from this datum's
            // state, not the previous one's.
            iHasArtistColumn = iArtistCell.Visible;

            // Album
            string albumName = Helper.GetTagValue(aMediaDatum[iAppTab.Network.TagManager.Audio.AlbumTitle]);
            string parentAlbumTitle = iParentMediaDatum != null ? Helper.GetTagValue(iParentMediaDatum[iAppTab.Network.TagManager.Audio.AlbumTitle]) : null;

            // Same rule as for the artist: the album cell shows when the track's album title
            // differs from the parent's, or when full details are requested.
            bool differentAlbum = albumName != parentAlbumTitle;

            iAlbumCell.Visible = false;
            if (iIncludeTrackDetails || differentAlbum) {
                // only show album column when different from previous album or when single track listing
                if (aMediaDatum[iAppTab.Network.TagManager.Audio.AlbumTitle] != null && aMediaDatum[iAppTab.Network.TagManager.Audio.AlbumTitle].Value != null) {
                    iAlbumNameLinkView.SetValue(aMediaDatum[iAppTab.Network.TagManager.Audio.AlbumTitle].Value);
                    iAlbumCell.Visible = true;
                }
                else {
                    // no album
                    iAlbumCell.Visible = false;
                }
            }
            iHasAlbumColumn = iAlbumCell.Visible;

            // Track
            if (iIncludeTrackNumber) {
                string trackNo = string.Empty;
                if (aMediaDatum[iAppTab.Network.TagManager.Audio.Track] != null) {
                    trackNo = aMediaDatum[iAppTab.Network.TagManager.Audio.Track].Value;

                    // Single-character numbers are padded and given a dot, so "7" becomes "07."
                    // and "12" becomes "12.". An empty value stays empty, and a missing tag leaves
                    // the label blank.
                    if (trackNo.Length == 1) {
                        trackNo = "0" + trackNo + ".";
                    } else if (trackNo.Length > 0) {
                        trackNo += ".";
                    }
                }
                iTrackNumberLabel.Text = trackNo;
            }

            // Preview
            if (iIncludePreview) {
                iPreviewImage.Uri = Helper.GetArtwork(iAppTab.Network, iAppTab.Log, aMediaDatum, kImageSize, Config.kDefaultAlbumImage);
            }

            // Config.kMaxTrackTitleSize is passed as a size argument to Helper.GetTitle.
            iTrackTitleLabel.Text = Helper.GetTitle(iAppTab.Network, aMediaDatum, Config.kMaxTrackTitleSize);

            // Set additional cell
            if (iParentTag != null) {
                iAdditionalCell.Visible = false;
                // The cell shows the parent's value when any of the track's values for the parent
                // tag equals it. It stays hidden when the parent tag is artist and the track's
                // artist equals its album artist. Example: parent value "A" with track values
                // ["B", "A"] gives a match, so "A" is shown.
                if (TagMatches(iParentTag, iParentMediaDatum, aMediaDatum) && !HideArtistTag(iParentTag, iParentMediaDatum, aMediaDatum) && iParentMediaDatum[iParentTag].Value != null) {
                    iAdditionalCellLinkView.SetValue(iParentMediaDatum[iParentTag].Value);
                    iAdditionalCell.Visible = true;
                }
                iHasAdditionalColumn = iAdditionalCell.Visible;
            }

            var qualityBadge = Helper.GetQualityBadge(iAppTab.Network.TagManager, aMediaDatum);
            // An empty or null badge hides the label and clears its text, so a reused row keeps no
            // stale badge.
            if (!string.IsNullOrEmpty(qualityBadge)) {
                iQualityBadgeLabel.Text = qualityBadge;
                iQualityBadgeLabel.Visible = true;
            } else {
                iQualityBadgeLabel.Text = "";
                iQualityBadgeLabel.Visible = false;
            }

            // The starred class is added or removed explicitly on each call, because the same row
            // may be refilled with a different datum.
            if (iFavouritesManager.CanFavourite(aMediaDatum)) {
                iFavouritedBadgeContainer.Visible = true;
                if (iFavouritesManager.IsFavourited(aMediaDatum)) {
                    iFavouritedBadgeContainer.AddClass("icon-Starred");
                } else {
                    iFavouritedBadgeContainer.RemoveClass("icon-Starred");
                }
            } else {
                iFavouritedBadgeContainer.Visible = false;
            }

            // Rows whose datum has no Uri tag get the disabled style instead of the link style.
            if (iMediaDatum[iAppTab.Network.TagManager.Audio.Uri] != null) {
                iContainer.AddClass("common-link");
                iContainer.RemoveClass("common-text-disabled");
            } else {
                iContainer.AddClass("common-text-disabled");
                iContainer.RemoveClass("common-link");
            }

            FitCells();

            // Reapplied here because the selection may outlive the datum. Showing actions on a
            // selected row hides the cells just computed, after saving their state.
            if (iSelectionManager.IsSelected(this)) {
                ShowTrackActions();
            }
            else {
                HideTrackActions();
            }

            if (Helper.IsTuneInStation(iAppTab.Network.TagManager, aMediaDatum)) {
                // We don't have any relevant station stuff. Show the special widget
                Helper.FindAndRemoveChild(iContainer, iTrackSelectedActionsWidget);
                iTrackSelectedActionsWidget = new TuneInStationTrackActionsWidget(
                    iAppTab, iParentScroller, iProxyMediaEndpoint, iWatchableCurrentRoom, iPlaylists, iFavouritesManager, false, "widget-track-track-actions", null, iShowMetadata, () => {
                        if (iSelectionManager.IsSelected(this)) {
                            iSelectionManager.Deselect(this);
                        }
                    }, null);
                iTrackSelectedActionsWidget.ToggleTopLevelButtonsVisibility(false);
                iTrackSelectedActionsWidget.SetMediaDatums(new List<IMediaDatum>() { aMediaDatum }, true);
                iContainer.Add(iTrackSelectedActionsWidget);
            }
        }

        /// <summary>
        /// True only when the tag is the artist tag and the track's artist value equals its
        /// album-artist value. SetValue uses this to keep the additional cell from repeating the
        /// artist in that case.
        /// </summary>
        private bool HideArtistTag(ITag aTag, IMediaDatum aParentDatum, IMediaDatum aMediaDatum) {
            return aTag == iAppTab.Network.TagManager.Audio.Artist 
                && aMediaDatum[iAppTab.Network.TagManager.Audio.Artist] != null 
                && aMediaDatum[iAppTab.Network.TagManager.Audio.AlbumArtist] != null 
                && aMediaDatum[iAppTab.Network.TagManager.Audio.Artist].Value == aMediaDatum[iAppTab.Network.TagManager.Audio.AlbumArtist].Value;
        }

        /// <summary>
        /// Returns false if the tag, either datum, or either datum's value for the tag is null.
        /// Otherwise it compares the parent's single Value against each of the track's Values.
        /// </summary>
        private bool TagMatches(ITag aTag, IMediaDatum aParentDatum, IMediaDatum aMediaDatum) {
            if (aTag == null || aMediaDatum == null || aParentDatum == null) return false;
            if (aMediaDatum[aTag] == null || aParentDatum[aTag] == null) return false;

            string parentValue = aParentDatum[aTag].Value;
            foreach (string value in aMediaDatum[aTag].Values) {
                if (parentValue == value) {
                    return true;
                }
            }
            return false;
        }

        public JContainer Container {
            get {
                return iContainer;
            }
        }

        public IMediaDatum MediaDatum {
            get {
                return iMediaDatum;
            }
        }

        /// <summary>
        /// The row's identity is its container's id.
        /// </summary>
        public string Id {
            get {
                return iContainer.Id;
            }
        }

        /// <summary>
        /// Disposes the handler, then the current actions widget, then the container.
        /// </summary>
        public void Dispose() {
            iDisposeHandler.Dispose();
            iTrackSelectedActionsWidget.Dispose();
            iContainer.Dispose();
        }

        /// <summary>
        /// Selection callbacks: Deselect restores the info cells and Select swaps them for the
        /// action buttons.
        /// </summary>
        public void Deselect()
        {
            HideTrackActions();
        }

        public void Select()
        {
            ShowTrackActions();
        }

        /// <summary>
        /// Uses the datum id, falling back to the title tag's value, then to null. SetValue must
        /// have run first, since iMediaDatum is read directly.
        /// </summary>
        public string SelectionId
        {
            get {
                if (iMediaDatum.Id != null) {
                    return iMediaDatum.Id;
                }
                if (iMediaDatum[iAppTab.Network.TagManager.Audio.Title] != null) {
                    return iMediaDatum[iAppTab.Network.TagManager.Audio.Title].Value;
                }
                return null;
            }
        }
    }
}

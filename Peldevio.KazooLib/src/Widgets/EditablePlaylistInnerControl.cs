/*
 * Draws one row of an editable playlist, which is a header, a single track or a track inside a
 * group. The row is a container holding a hint image, a favourite badge, an artwork preview and up
 * to three labels. SetValue binds the row to an item: it copies the item's metadata into a media
 * datum for the favourites manager, fills the labels from Helper.GetInfo, and registers callbacks
 * on the playlist view so that later selection, playing and buffering changes restyle the row. The
 * badge is refreshed through UpdateFavouriteBadge when the row is bound, when edit mode changes,
 * when the manager raises its change event and when a toggle completes. Dispose unsubscribes from
 * the manager and disposes the container.
 */
using System;
using System.Collections.Generic;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Providers;
using Peldevio.KazooLib.Views.CommonView;
using ohLog;
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.Runner.Framework;

namespace Peldevio.KazooLib.Widgets
{
    /// <summary>
    /// SetValue first removes the emphasis classes a previous binding may have added, so one
    /// instance can be bound to a new item.
    /// </summary>
    public class EditablePlaylistInnerControl : IInnerControl<IMediaPreset>
    {
        /// <summary>
        /// Requested artwork size, passed to Helper.GetArtwork for the preview image.
        /// </summary>
        private const uint kImageSize = 50;
        
        private readonly IMediaEndpointFavouritesManager iFavouritesManager;
        
        private ITopologyNetwork iNetwork;
        private IContainerControl iContainer;
        private IImageControl iHintImage;


        private IPlaylistView<IMediaPreset> iPlaylistView;

        private IContainerControl iPreviewContainer;
        private IContainerControl iTitleContainer;
        private IContainerControl iSubtitle1Container;
        private IContainerControl iSubtitle2Container;
        /// <summary>
        /// Button container that holds the small favourites spinner; the icon-Star or icon-Starred
        /// class on it shows the favourite state.
        /// </summary>
        private JButtonContainer iFavouritedBadge;

        private IObservableImageControl iPreviewImage;
        private ILabelControl iTitle;
        private ILabelControl iSubtitle1;
        private ILabelControl iSubtitle2;

        private ILog iLog;

        /// <summary>
        /// Set from PresetPlaying when the row is bound, without changing any style; the strong
        /// text style is applied only through the Current setter.
        /// </summary>
        private bool iCurrent;

        private TabHandlers iTabHandlers;
        /// <summary>
        /// Play icon label, created only while the row is playing and null otherwise, so it also
        /// serves as the "icon is shown" flag.
        /// </summary>
        private ILabelControl iPlay;
        /// <summary>
        /// Row spinner inserted at index 0 while buffering or deleting; null when no spinner is in
        /// the container.
        /// </summary>
        private SpinnerWidget iSpinner;
        /// <summary>
        /// Copy of the bound item's metadata, or null for header rows. The toggle callback compares
        /// it by reference to detect that the row has been rebound.
        /// </summary>
        private IMediaDatum iMediaDatum;
        private bool iEditMode;
        private SpinnerWidget iFavouritesSpinner;

        // Constructors
        public EditablePlaylistInnerControl(ITopologyNetwork aNetwork, TabHandlers aTabHandlers, IImageScheduler aImageScheduler, ILog aLog, IMediaEndpointFavouritesManager aFavouritesManager)
        {
            iNetwork = aNetwork;
            iTabHandlers = aTabHandlers;
            iFavouritesManager = aFavouritesManager;

            // Overall container
            iContainer = aTabHandlers.Handler.CreateContainer();
            iHintImage = aTabHandlers.Handler.CreateImage(string.Empty).WithClass("playlist-hint");
            iContainer.Add(iHintImage);
            // Favourited badge
            iFavouritedBadge = aTabHandlers.HandlerOhJ.CreateButtonContainer().WithClass("view-playlist-item-favourite-badge");
            iFavouritesSpinner = new SpinnerWidget(aTabHandlers, "spinner-sm", false);
            iFavouritesSpinner.Visible = false;
            iFavouritedBadge.Add(iFavouritesSpinner);
            iFavouritedBadge.Visible = false;
            iFavouritedBadge.Disabled = true;
            iContainer.Add(iFavouritedBadge);
            // Removed again in Dispose; otherwise the manager would keep calling into this
            // control.
            iFavouritesManager.EventFavouritesChanged += EventFavouritesChanged;

            // Shows the spinner and clears both star classes, so neither icon is visible while the
            // toggle is in progress.
            iFavouritedBadge.Vclick += delegate (object s, EventArgs e) 
            {
                iFavouritesSpinner.Visible = true;
                iFavouritedBadge.RemoveClass("icon-Star");
                iFavouritedBadge.RemoveClass("icon-Starred");
                if (iMediaDatum != null)
                {
                    // SetValue builds a new MediaDatum on every call, so after any rebinding the
                    // reference differs and the completion callback leaves the badge alone.
                    IMediaDatum mediaDatum = iMediaDatum;
                    bool favourited = iFavouritesManager.IsFavourited(iMediaDatum);
                    iFavouritesManager.ToggleFavourited(iMediaDatum, !favourited,
                        () =>
                               {
                                   if (iMediaDatum == mediaDatum)
                                   {
                                       // Forces the icon to the requested state instead of
                                       // querying IsFavourited again, and hides the spinner.
                                       UpdateFavouriteBadge(true, !favourited);
                                   }
                               });
                }
            };

            // Preview
            iPreviewContainer = aTabHandlers.Handler.CreateContainer().WithClass("view-playlist-header-preview");
            iPreviewImage = aImageScheduler.CreateImage(Config.kDefaultSmallAlbumImage);
            // Falls back to the error image once. Because the handler skips the error image itself
            // and empty URIs, a failing error image cannot retrigger this handler.
            iPreviewImage.Error += delegate(object s, EventArgs e)
            {
                if (iPreviewImage.Uri != Config.kDefaultErrorImage && !string.IsNullOrEmpty(iPreviewImage.Uri))
                {
                    UserLog.Instance.Write("Playlist widget failed artwork request: " + iPreviewImage.Uri);
                    iPreviewImage.Uri = Config.kDefaultErrorImage;
                }
            }; 
            iPreviewContainer.Add(iPreviewImage);
            iContainer.Add(iPreviewContainer);

            // Title
            iTitleContainer = aTabHandlers.Handler.CreateContainer().WithClass("ellipsis");
            iTitle = aTabHandlers.Handler.CreateLabel(String.Empty).WithClass("view-playlist-title");
            iTitleContainer.Add(iTitle);
            iContainer.Add(iTitleContainer);

            // Subtitle 1
            iSubtitle1Container = aTabHandlers.Handler.CreateContainer().WithClass("ellipsis view-playlist-subtitle1");
            iSubtitle1 = aTabHandlers.Handler.CreateLabel(String.Empty);
            iSubtitle1Container.Add(iSubtitle1);
            iContainer.Add(iSubtitle1Container);

            // Subtitle 2
            iSubtitle2Container = aTabHandlers.Handler.CreateContainer().WithClass("ellipsis view-playlist-subtitle2");
            iSubtitle2 = aTabHandlers.Handler.CreateLabel(String.Empty);
            iSubtitle2Container.Add(iSubtitle2);
            iContainer.Add(iSubtitle2Container);

            // Logging
            iLog = aLog;
        }

        /// <summary>
        /// Sets edit mode and refreshes the favourite badge.
        /// </summary>
        public bool EditMode
        {
            // Write-only. While edit mode is on, UpdateFavouriteBadge hides and disables the
            // badge.
            set
            {
                iEditMode = value;
                UpdateFavouriteBadge(true, null);
            }
        }

        // IInnerControl<IMediaPreset>

        public void SetValue(IDraggableListItem<IMediaPreset> aItem)
        {
            // Non-header rows get a fresh MediaDatum holding every metadata pair of the item.
            // Header rows get null, which hides the badge.
            if (aItem.MediaPresetDisplayType != DraggableListItemType.HEADER)
            {
                MediaDatum mediaDatum = new MediaDatum(string.Empty);
                foreach (KeyValuePair<ITag, IMediaValue> item in aItem.Value.Metadata)
                {
                    mediaDatum.Add(item.Key, item.Value);
                }
                iMediaDatum = mediaDatum;
            }
            else
            {
                iMediaDatum = null;
            }
            UpdateFavouriteBadge(true, null);
            // The item must also implement IPlaylistView<IMediaPreset>, otherwise the cast throws
            // InvalidCastException.
            iPlaylistView = (IPlaylistView<IMediaPreset>)aItem;
            // Clears emphasis added by the Current setter under a previous binding.
            iTitle.RemoveClass("common-text-strong");
            iSubtitle1.RemoveClass("common-text-selected");
            iSubtitle2.RemoveClass("common-text-selected");
            Info info = Helper.GetInfo(iNetwork, iPlaylistView.Value.Metadata, null, false);
            info.ArtworkUri = Helper.GetArtwork(iNetwork, iLog, iPlaylistView.Value.Metadata, kImageSize, Config.kDefaultSmallAlbumImage);
            // Any type other than HEADER and SINGLETRACK takes the default branch, and LASTTRACK
            // is flagged there. Numbered rows prefix the index: index 3 and title "Intro" give "3.
            // Intro".
            switch (aItem.MediaPresetDisplayType)
            {
                case DraggableListItemType.HEADER:
                    SetHeaderWithTracks(info);
                    break;
                case DraggableListItemType.SINGLETRACK:
                    info.Title = string.Format("{0}. {1}", iPlaylistView.Index, info.Title);
                    SetHeaderWithSingleTrack(info);
                    break;
                default:
                    info.Title = string.Format("{0}. {1}", iPlaylistView.Index, info.Title);
                    SetTracks(info, aItem.MediaPresetDisplayType == DraggableListItemType.LASTTRACK);
                    break;
            }
            iCurrent = iPlaylistView.PresetPlaying;

            // Only header and single-track rows show an endpoint hint. Any other row gets an empty
            // string, and its hint image is hidden.
            string hint = aItem.MediaPresetDisplayType == DraggableListItemType.HEADER ||
                                 iPlaylistView.MediaPresetDisplayType == DraggableListItemType.SINGLETRACK ?
                                 Helper.GetEndpointHint(aItem.Value.Metadata, iNetwork) :
                                 string.Empty;
            if (hint == string.Empty)
            {
                iHintImage.Visible = false;
            }
            else
            {
                // Assigned only when it differs, so an unchanged hint URI is not set again.
                if (hint != iHintImage.Uri)
                {
                    iHintImage.Uri = hint;
                }
                iHintImage.Visible = true;
            }
            // Removes any spinner and dimming left over from a previous binding before the playing
            // state is applied.
            ShowSpinner(false, false);
            SetPlaying(iPlaylistView.PresetPlaying);
            // These callbacks are replaced on each binding and they capture this control, so the
            // playlist view drives whichever control bound it last.
            iPlaylistView.SelectedAction = (selected) => { Current = selected; };
            iPlaylistView.PlayingAction = (playing) => { SetPlaying(playing); };
            iPlaylistView.BufferingAction = (buffering) => { ShowSpinner(buffering, false); };
        }

        /// <summary>
        /// Does not hide the spinner, so a spinner shown for a toggle still in progress stays until
        /// that toggle's completion callback runs.
        /// </summary>
        private void EventFavouritesChanged(object sender, EventArgs args)
        {
            UpdateFavouriteBadge(false, null);
        }

        /// <summary>
        /// aForcedState, when set, overrides IsFavourited; for example, forced false while
        /// IsFavourited returns true shows icon-Star. The badge is shown and enabled only outside
        /// edit mode, with a non-null datum that CanFavourite accepts.
        /// </summary>
        private void UpdateFavouriteBadge(bool aHideSpinner, bool? aForcedState)
        {
            if (aHideSpinner)
            {
                iFavouritesSpinner.Visible = false;
            }
            if (!iEditMode && iMediaDatum != null && iFavouritesManager.CanFavourite(iMediaDatum))
            {
                iFavouritedBadge.Visible = true;
                iFavouritedBadge.Disabled = false;
                bool favourited = iFavouritesManager.IsFavourited(iMediaDatum);
                if (aForcedState.HasValue)
                {
                    favourited = aForcedState.Value;
                }
                if (favourited)
                {
                    iFavouritedBadge.RemoveClass("icon-Star");
                    iFavouritedBadge.AddClass("icon-Starred");
                }
                else
                {
                    iFavouritedBadge.RemoveClass("icon-Starred");
                    iFavouritedBadge.AddClass("icon-Star");
                }
            }
            else
            {
                iFavouritedBadge.Visible = false;
                iFavouritedBadge.Disabled = true;
            }
        }

        /// <summary>
        /// Does nothing before the first SetValue. The show path acts only when no spinner exists,
        /// so a second show call while a spinner is present changes nothing, even with a different
        /// aDeleting. Header rows never get a spinner widget, so iSpinner stays null for them and
        /// each show call applies the dimming again.
        /// </summary>
        public void ShowSpinner(bool aShow, bool aDeleting)
        {
            if (iPlaylistView != null)
            {
                if (aShow)
                {
                    if (iSpinner == null)
                    {
                        if (iPlaylistView.MediaPresetDisplayType != DraggableListItemType.HEADER)
                        {
                            iSpinner = new SpinnerWidget(iTabHandlers, "spinner-sm checkbox-spinner", false);
                            iContainer.Insert(iSpinner, 0);
                        }
                        if (aDeleting)
                        {
                            // When deleting, single-track and header rows dim the preview and all
                            // three labels, while grouped track rows dim only the labels.
                            if (iPlaylistView.MediaPresetDisplayType == DraggableListItemType.SINGLETRACK ||
                                iPlaylistView.MediaPresetDisplayType == DraggableListItemType.HEADER)
                            {
                                if (iPreviewImage != null)
                                {
                                    iPreviewImage.AddClass("common-dim");
                                }
                                iTitle.AddClass("common-dim");
                                iSubtitle2.AddClass("common-dim");
                                iSubtitle1.AddClass("common-dim");
                            }
                            else
                            {
                                iTitle.AddClass("common-dim");
                                iSubtitle2.AddClass("common-dim");
                                iSubtitle1.AddClass("common-dim");
                            }
                        }
                        else if (iPlaylistView.MediaPresetDisplayType == DraggableListItemType.SINGLETRACK && iPreviewImage != null)
                        {
                            iPreviewImage.AddClass("common-dim");
                        }
                    }
                }
                else
                {
                    // The hide path removes the spinner and every dim class, whichever show path
                    // added them.
                    if (iSpinner != null)
                    {
                        Helper.FindAndRemoveChild(iContainer, iSpinner);
                        iSpinner = null;
                    }
                    iTitle.RemoveClass("common-dim");
                    iSubtitle2.RemoveClass("common-dim");
                    iSubtitle1.RemoveClass("common-dim");
                    if (iPreviewImage != null)
                    {
                        iPreviewImage.RemoveClass("common-dim");
                    }
                }
            }
        }

        /// <summary>
        /// Header rows emphasise iSubtitle2 and other rows emphasise iTitle. The setter reads
        /// iPlaylistView, so it needs SetValue to have run first.
        /// </summary>
        public bool Current
        {
            get
            {
                return iCurrent;
            }
            set
            {
                iCurrent = value;
                if (iCurrent)
                {
                    if (iPlaylistView.MediaPresetDisplayType == DraggableListItemType.HEADER)
                    {
                        iSubtitle2.AddClass("common-text-strong");
                    }
                    else
                    {
                        iTitle.AddClass("common-text-strong");
                    }
                }
                else
                {
                    if (iPlaylistView.MediaPresetDisplayType == DraggableListItemType.HEADER)
                    {
                        iSubtitle2.RemoveClass("common-text-strong");
                    }
                    else
                    {
                        iTitle.RemoveClass("common-text-strong");
                    }
                }
            }
        }

        /// <summary>
        /// Only non-header rows get the play icon. It is created once and reused while playing, and
        /// stopping removes both the icon and the container class.
        /// </summary>
        private void SetPlaying(bool aPlaying)
        {
            if (aPlaying && iPlaylistView.MediaPresetDisplayType != DraggableListItemType.HEADER)
            {
                if (iPlay == null)
                {
                    iPlay = iTabHandlers.HandlerOhJ.CreateLabel(string.Empty).WithClass("icon-Volume view-playlist-play-icon common-text-active");
                    iContainer.AddClass("view-playlist-play");
                    iContainer.Add(iPlay);
                }
            }
            else
            {
                iContainer.RemoveClass("view-playlist-play");
                if (iPlay != null)
                {
                    Helper.FindAndRemoveChild(iContainer, iPlay);
                    iPlay = null;
                }
            }
        }

        /// <summary>
        /// Makes every part of the row visible and loads the artwork; the callers then hide or
        /// restyle parts for their row type.
        /// </summary>
        private void SetHeader(Info aInfo)
        {
            iPreviewContainer.Visible = true;
            iPreviewImage.Uri = aInfo.ArtworkUri;
            iTitleContainer.Visible = true;
            iSubtitle1Container.Visible = true;
            iSubtitle2Container.Visible = true;
            iTitle.AddClass("common-text");
        }

        private void SetHeaderWithTracks(Info aInfo)
        {
            SetHeader(aInfo);

            // The title shows Subtitle2 from the info. The first subtitle becomes "Various
            // Artists" when the view's Subtitle is non-empty, and the second subtitle line is
            // hidden.
            iTitle.Text = aInfo.Subtitle2;
            iSubtitle1.Text = string.IsNullOrEmpty(iPlaylistView.Subtitle) ? aInfo.Subtitle1 : "Various Artists";
            iSubtitle2Container.Visible = false;

            iTitle.RemoveClass("common-text");
        }

        private void SetHeaderWithSingleTrack(Info aInfo)
        {
            SetHeader(aInfo);

            // Single-track rows show all three lines, with the title already carrying its index
            // prefix.
            iTitle.Text = aInfo.Title;
            iSubtitle1.Text = aInfo.Subtitle1;
            iSubtitle2.Text = aInfo.Subtitle2;

            iTitle.RemoveClass("common-text");
            iSubtitle2Container.RemoveClass("common-text-inactive");
        }

        /// <summary>
        /// Grouped track rows hide the preview and title and put the numbered title in the first
        /// subtitle. A second line and the hasartist class appear only when the view has a
        /// Subtitle.
        /// </summary>
        private void SetTracks(Info aInfo, bool aIsLastTrack)
        {
            iPreviewContainer.Visible = false;
            iTitleContainer.Visible = false;
            iSubtitle1Container.Visible = true;
            iSubtitle1.Text = aInfo.Title;
            if (string.IsNullOrEmpty(iPlaylistView.Subtitle))
            {
                iSubtitle2Container.Visible = false;
                iContainer.RemoveClass("view-playlist-item-hasartist");
            }
            else
            {
                iSubtitle2.Text = iPlaylistView.Subtitle;
                iSubtitle2Container.Visible = true;
                iContainer.AddClass("view-playlist-item-hasartist");
            }

            iTitle.RemoveClass("common-text");
            iSubtitle2Container.RemoveClass("common-text-inactive");
        }

        /// <summary>
        /// Delegates to the overall container's Id.
        /// </summary>
        public string Id { get { return iContainer.Id; } }

        public void Dispose()
        {
            // Unsubscribes before disposing the container, so a change event cannot reach a
            // control whose container is disposed.
            iFavouritesManager.EventFavouritesChanged -= EventFavouritesChanged;
            
            iPlay = null;
            iContainer.Dispose();
        }
    }
}

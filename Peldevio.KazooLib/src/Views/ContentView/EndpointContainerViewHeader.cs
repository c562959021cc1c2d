/*
 * Builds a header for a media container: an accordion holding a loading spinner, and a details
 * panel with artwork, title, subtitle, description, an optional track-actions widget and hidden
 * edit controls. The constructor assembles the whole control tree and wires every event. Callers
 * then fill in Title, SubTitle, Description and ImageUri, and call HideSpinner to swap the spinner
 * for the details. ShowEditControls supplies the callbacks that the Edit button, title box and
 * delete buttons invoke. The iIsEditing flag decides whether title changes are saved, which title
 * control is visible and whether the actions widget or the edit actions show. The TuneIn subclass
 * picks a program widget for some albums.
 */
using System;
using System.Collections.Generic;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Services;
using Peldevio.KazooLib.Widgets;
using CyreTro.Org;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Views.ContentView
{
    // Header view which displays details about a media item, and optionally (if edit controls are shown)
    // provides controls to allow the user to edit the header and modify a playlist's contents.

    public class EndpointContainerViewHeader : ContainerWrapper<IContainerControl>, IView
    {
        /// <summary>
        /// Supplies the tab handlers used to create every control, and the network whose tag
        /// manager is used to inspect the media datum.
        /// </summary>
        protected readonly AppTab iAppTab;

        protected readonly IProxyMediaEndpoint iProxyMediaEndpoint;
        private readonly TabHandlers iHandlers;
        protected readonly IWatchable<IRoomController> iWatchableCurrentRoom;
        protected readonly IMediaDatum iMediaDatum;
        protected readonly IPlaylistsController iPlaylists;


        /// <summary>
        /// Passed to each TrackActionsWidget. It is protected so the subclass can pass it to the
        /// program widget too.
        /// </summary>
        protected JScroller iParentScroller;
        // Layout.
        private readonly JAccordion iAccordion;
        /// <summary>
        /// The spinner and iHeaderContainer are always shown opposite each other: the spinner
        /// starts visible, and HideSpinner and ShowSpinner swap them.
        /// </summary>
        private readonly SpinnerWidget iSpinner;
        private readonly IContainerControl iHeaderContainer;
        /// <summary>
        /// Fits iImage inside iImageContainer using Contain positioning. Refresh re-runs it, and
        /// Dispose releases it after the base.
        /// </summary>
        private readonly JPosition iPosition;

        // Header
        private readonly IObservableImageControl iImage;
        private readonly IContainerControl iImageContainer;
        /// <summary>
        /// Holds the Remove and Delete Playlist buttons. It is visible only while editing and while
        /// edit controls are enabled.
        /// </summary>
        private readonly IContainerControl iEditControlsContainer;

        private readonly JLabel iTitleLabel;
        private readonly JTextbox iTitleEditBox;

        private readonly JHtmlLabel iDescriptionLabel;


        // Edit controls container widgets.
        private readonly LargeIconButtonWidget iEditButton;
        private readonly LargeIconButtonWidget iCancelEditButton;
        private readonly LargeIconButtonWidget iDeleteSelectedTracksButton;
        private readonly LargeIconButtonWidget iDeleteContainerButton;

        /// <summary>
        /// Stays null when there is no media datum, or for a TuneIn item whose type has no Album
        /// tag, so every use checks for null first.
        /// </summary>
        protected TrackActionsWidget iAlbumActions;

        private readonly IContainerControl iEditButtonContainer;
        /// <summary>
        /// The clear (close icon) button beside the title textbox. It is shown and hidden together
        /// with the textbox.
        /// </summary>
        private readonly IContainerControl iTitleClearContainer;

        // Description "see more" arrow.
        private JLabel iArrow;

        /// <summary>
        /// Starts as the default album image. A null value hides the artwork container.
        /// </summary>
        private string iImageUri;
        private string iSubTitle;
        /// <summary>
        /// Assigned by CreateSubheader during construction. The SubTitle setter invokes it, so an
        /// override of CreateSubheader that leaves it null makes setting SubTitle throw a
        /// NullReferenceException.
        /// </summary>
        protected Action<string> iSetSubTitle;

        /// <summary>
        /// Backing delegate for the TextStateChanged event.
        /// </summary>
        private EventHandler<AccordionEventArgs> iTextStateChanged;

        // Edit header mode callbacks.
        private Action<bool> iEditModeChanged;
        /// <summary>
        /// This and the two delete callbacks below stay null until ShowEditControls sets them. A
        /// null save action leaves the title read-only even in edit mode.
        /// </summary>
        private Action<string> iSaveTitleAction;
        private Action iDeleteSelectedTracksClicked;
        private Action iDeleteContainerClicked;
        /// <summary>
        /// False until the Edit button is clicked. The throttled title handler and
        /// EditControlsEnabled both read it.
        /// </summary>
        private bool iIsEditing;

        /// <summary>
        /// CreateSubheader and CreateTracksWidget are virtual and are called from here, so
        /// overrides run before any derived constructor body has executed.
        /// </summary>
        public EndpointContainerViewHeader(AppTab aAppTab, IWatchable<IRoomController> aWatchableCurrentRoom,
            IProxyMediaEndpoint aProxyMediaEndpoint,
            IMediaDatum aMediaDatum, uint aImageSize, IPlaylistsController aPlaylists,
            IMediaEndpointFavouritesManager aFavouritesManager,
            JScroller aParentScroller, Action<IMediaDatum> aShowMetadata)
        {
            iAppTab = aAppTab;
            iHandlers = aAppTab.TabHandler;

            iWatchableCurrentRoom = aWatchableCurrentRoom;
            iProxyMediaEndpoint = aProxyMediaEndpoint;
            iMediaDatum = aMediaDatum;
            iPlaylists = aPlaylists;
            iParentScroller = aParentScroller;

            //set large image size for default tunein icon
            if (aProxyMediaEndpoint.Id == TuneInService.kServiceId && iMediaDatum != null && !Helper.IsAlbum(iAppTab.Network, iMediaDatum) && iMediaDatum[iAppTab.Network.TagManager.Audio.Artwork] == null)
            {
                // For a TuneIn item that is not an album and has no artwork tag, the image size
                // becomes 10, so the collapsed height below is 10 + 40 = 50.
                aImageSize = 10;
            }
           

            // Layout
            var accordion = iHandlers.HandlerOhJ.CreateAccordion(new JAccordionOptions() { CollapsedHeight = "'" + (aImageSize + 40) + "'" });
            iAccordion = accordion
                .WithClass("spinner-center-parent header-accordion");

            // The spinner starts visible and the details stay hidden until HideSpinner runs.
            iSpinner = new SpinnerWidget(iHandlers, "spinner-lg", false);
            iSpinner.Visible = true;

            iHeaderContainer = iHandlers.Handler.CreateContainer()
                .WithClass("view-album-details");
            iHeaderContainer.Visible = false;


            // Accordion children are the spinner, then the header. OnOverflow may later append the
            // arrow after them.
            iAccordion.Add(iSpinner);
            iAccordion.Add(iHeaderContainer);

            iImageUri = Config.kDefaultAlbumImage;

            var controlsContainer = iHandlers.HandlerOhJ.CreateContainer()
                .WithClass("view-album-details-content  foreground-bleed");
            iHeaderContainer.Add(controlsContainer);

            iImageContainer = iHandlers.HandlerOhJ.CreateContainer()
                .WithClass("view-album-artwork common-shadow");
            iImage = iHandlers.HandlerOhJ.CreateImage(iImageUri);
            iPosition = iHandlers.HandlerOhJ.CreatePosition(iImage, iImageContainer, new JPositionOptions
            {
                PositioningType = ePositioningType.Contain
            });
            // A failed load swaps the picture for the error image, whatever URI was set.
            iImage.Error += (s, e) => iImage.Uri = Config.kDefaultErrorImage;
            iImageContainer.Add(iImage);
            controlsContainer.Add(iImageContainer);

            iEditButtonContainer = iHandlers.Handler.CreateContainer()
                .WithClass("view-album-details-edit");
            iEditButtonContainer.Visible = false;

            // Edit and Done use the same icon. SetEditMode shows only one of them at a time, and
            // Done starts hidden.
            iEditButton = new LargeIconButtonWidget(iAppTab, string.Empty, "icon-Settings", "Edit");
            iCancelEditButton = new LargeIconButtonWidget(iAppTab, string.Empty, "icon-Settings", "Done");
            iCancelEditButton.Container.AddClass("common-text-active");
            iCancelEditButton.Container.Visible = false;
            // SetEditMode asserts that iEditModeChanged is set. iEditButtonContainer therefore
            // stays hidden until ShowEditControls has stored it.
            iEditButton.Container.Vclick += (s, e) => SetEditMode(true);
            iCancelEditButton.Container.Vclick += (s, e) => SetEditMode(false);

            iEditButtonContainer.Add(iEditButton.Container);
            iEditButtonContainer.Add(iCancelEditButton.Container);

            var titleContainer = iHandlers.Handler.CreateContainer()
                .WithClass("view-album-title");

            iTitleLabel = iHandlers.HandlerOhJ.CreateLabel(string.Empty)
               .WithClass("view-album-title-text", "common-text common-text-strong", "ellipsis");

            var titleTextContainer = iHandlers.HandlerOhJ.CreateContainer()
                .WithClass("view-album-title-text-container");
            titleTextContainer.Add(iTitleLabel);

            // Hidden until ShowTitleEditor runs, so the label is shown outside edit mode.
            iTitleEditBox = iHandlers.HandlerOhJ.CreateTextbox(new JTextboxOptions { Confirm = false, Placeholder = "Playlist name" })
                .WithClass("view-album-title-text", "common-text common-text-strong");
            iTitleEditBox.Visible = false;


            iTitleClearContainer = aAppTab.TabHandler.HandlerOhJ.CreateContainer()
                .WithClass("clear-button-container common-link");

            var titleClear = aAppTab.TabHandler.Handler.CreateLabel(string.Empty)
                .WithClass("header-widget-icon icon-Close");
            iTitleClearContainer.Add(titleClear);
            iTitleClearContainer.Visible = false;


            titleTextContainer.Add(iTitleEditBox);
            titleTextContainer.Add(iTitleClearContainer);

            // Clearing saves the empty name at once, without waiting for the throttled change. The
            // button is only visible while the editor is shown.
            iTitleClearContainer.Click += (s, e) =>
            {
                iTitleEditBox.Text = "";

                if (iSaveTitleAction != null)
                {
                    iSaveTitleAction(iTitleEditBox.Text);
                }
            };

            // Changes reported while not in edit mode are ignored, so only edits made during edit
            // mode reach the save callback.
            iTitleEditBox.ThrottledChange += (s, e) =>
            {
                if (iIsEditing)
                {
                    if (iSaveTitleAction != null)
                    {
                        iSaveTitleAction(iTitleEditBox.Text);
                    }
                }
            };

            titleContainer.Add(titleTextContainer);

            // Besides building the subtitle controls, CreateSubheader assigns iSetSubTitle, which
            // the SubTitle setter needs.
            var subheader = CreateSubheader();
            titleContainer.Add(subheader);

            controlsContainer.Add(titleContainer);
            controlsContainer.Add(iEditButtonContainer);
            
            // Album actions
            if (iMediaDatum != null)
            {
                // For TuneIn, the actions widget is created once for each Album tag in the datum's
                // type list, and not at all if there is none. Other endpoints always get one when
                // a datum exists.
                if (aProxyMediaEndpoint.Id == TuneInService.kServiceId)
                {
                    var tagManager = iAppTab.Network.TagManager;
                    foreach (var tag in iMediaDatum.Type)
                    {
                        if (tag == tagManager.Audio.Album)
                        {
                            CreateTracksWidget(iMediaDatum, iProxyMediaEndpoint, controlsContainer, aFavouritesManager, aShowMetadata);
                        }
                    }
                }
                else
                {
                    CreateTracksWidget(iMediaDatum, iProxyMediaEndpoint, controlsContainer, aFavouritesManager, aShowMetadata);
                }
                
            }

            // Edit controls.
            iEditControlsContainer = iHandlers.Handler.CreateContainer()
                .WithClass("edit-actions-widget");
            iEditControlsContainer.Visible = false;

            // Starts disabled. The owner reaches it through DeleteSelectedTracksButton to change
            // that state.
            iDeleteSelectedTracksButton = new LargeIconButtonWidget(iAppTab, string.Empty, "icon-Checkbox-selected", "Remove");
            iDeleteSelectedTracksButton.Container.Disabled = true;

            iDeleteSelectedTracksButton.Container.Vclick += (s, e) =>
            {
                if (iDeleteSelectedTracksClicked != null)
                {
                    iDeleteSelectedTracksClicked();
                }
            };

            iEditControlsContainer.Add(iDeleteSelectedTracksButton);

            iDeleteContainerButton = new LargeIconButtonWidget(iAppTab, "", "icon-Delete", "Delete Playlist");

            iDeleteContainerButton.Container.Vclick += (s, e) =>
            {
                if (iDeleteContainerClicked != null)
                {
                    iDeleteContainerClicked();
                }
            };

            iEditControlsContainer.Add(iDeleteContainerButton);

            controlsContainer.Add(iEditControlsContainer);

            // Links are stripped so the HTML description renders as text. Its Overflow event
            // drives the "see more" arrow through OnOverflow.
            iDescriptionLabel = iHandlers.HandlerOhJ.CreateHtmlLabel(string.Empty)
                .WithClass("common-text", "description-text");
            iDescriptionLabel.RemoveLinks();
            controlsContainer.Add(iDescriptionLabel);

            iDescriptionLabel.Overflow += OnOverflow;


            // The accordion is the root control that this wrapper exposes.
            iContainer = iAccordion;
        }

        protected virtual void CreateTracksWidget(IMediaDatum aMediaDatum, IProxyMediaEndpoint aProxyMediaEndpoint,
            JContainer controlsContainer, IMediaEndpointFavouritesManager aFavouritesManager, Action<IMediaDatum> iShowMetadata)
        {
            // Builds the default actions widget for the header's own datum, passed as a one-item
            // list, and appends it to the details panel. iAlbumActions keeps it so the rest of the
            // class can reach it.
            iAlbumActions = new TrackActionsWidget(iAppTab, iParentScroller, iProxyMediaEndpoint, iWatchableCurrentRoom,
               iPlaylists, aFavouritesManager, false, "view-album-details-track-actions", null,
               iShowMetadata, null, null);
            iAlbumActions.SetMediaDatums(new List<IMediaDatum> { iMediaDatum }, true);
            iAlbumActions.Container.AddClass("album-actions-widget");
            controlsContainer.Add(iAlbumActions);
        }

        // Properties.

        public bool EditControlsEnabled
        {
            // Disabling locks the edit and title controls and hides the edit actions. Enabling
            // shows the edit actions again only if edit mode is already on.
            set
            {
                iEditButton.Container.Disabled = !value;
                iCancelEditButton.Container.Disabled = !value;
                iTitleLabel.Disabled = !value;
                iTitleEditBox.Disabled = !value;
                iTitleClearContainer.Disabled = !value;
                iEditControlsContainer.Visible = (value && iIsEditing);
            }
        }

        public bool PlayControlsEnabled
        {
            // Forwards both the play flag and the add-to flag to the actions widget. Nothing
            // happens when no widget was created.
            set
            {
                // Forward to container list.
                if (iAlbumActions != null)
                {
                    iAlbumActions.PlayControlsEnabled = value;
                    iAlbumActions.AddToControlEnabled = value;
                }
            }
        }

        private void ShowTitleEditor()
        {
            // Callers reach this only when a save action exists; SetEditMode checks this.
            Do.Assert(iSaveTitleAction != null);

            // "()" is the placeholder shown for an empty title, so the editor starts empty instead
            // of showing the placeholder. For example, label "()" gives textbox "", while label
            // "Mix" gives textbox "Mix".
            if (iTitleLabel.Text == "()")
            {
                iTitleEditBox.Text = "";
            }
            else
            {
                iTitleEditBox.Text = iTitleLabel.Text;
            }

            iTitleEditBox.Visible = true;
            iTitleClearContainer.Visible = true;
            iTitleClearContainer.AddClass("inline-block");
            iTitleLabel.Visible = false;
        }

        /// <summary>
        /// Copies the edited text back into the label and hides the editor. This also runs when
        /// edit mode starts without a save action, in which case it only keeps the label visible.
        /// </summary>
        private void HideTitleEditor()
        {
            iTitleEditBox.Visible = false;
            iTitleClearContainer.Visible = false;
            iTitleClearContainer.RemoveClass("inline-block");
            iTitleLabel.Visible = true;

            if (iTitleEditBox.Text != iTitleLabel.Text)
            {
                iTitleLabel.Text = iTitleEditBox.Text;
            }

            // An empty edit restores the placeholder. For example, textbox "" makes the label ""
            // and then "()".
            if (iTitleLabel.Text == string.Empty)
            {
                iTitleLabel.Text = "()";
            }
        }

        /// <summary>
        /// The flag is set first so the throttled change handler sees the new mode. The widgets are
        /// then switched, and the owner's callback runs last so it sees the finished layout.
        /// </summary>
        private void SetEditMode(bool aEditing)
        {
            Do.Assert(iEditModeChanged != null);

            iIsEditing = aEditing;

            iEditButton.Container.Visible = !iIsEditing;
            iCancelEditButton.Container.Visible = iIsEditing;

            
            // Without a save action the title stays a read-only label even in edit mode.
            if (iIsEditing && iSaveTitleAction != null)
            {
                ShowTitleEditor();
            }
            else
            {
                HideTitleEditor();
            }

            iEditControlsContainer.Visible = iIsEditing;

            // The actions widget is hidden while editing, so only the edit actions are offered.
            if (iAlbumActions !=
                null)
            {
                iAlbumActions.Container.Visible = !iIsEditing;
            }
            

            iEditModeChanged(iIsEditing);

        }

        /// <summary>
        /// Must be called before the user can click Edit, because it makes the button visible and
        /// stores the callbacks SetEditMode relies on. The save action is not asserted and may be
        /// null, which disables title editing.
        /// </summary>
        public void ShowEditControls(Action<bool> aEditModeChanged, Action<string> aSaveTitleAction, Action aDeleteSelectedTracksClicked, Action aDeleteContainerClicked)
        {
            Do.Assert(aEditModeChanged != null);
            Do.Assert(aDeleteSelectedTracksClicked != null);
            Do.Assert(aDeleteContainerClicked != null);

            iEditButtonContainer.Visible = true;

            iEditModeChanged = aEditModeChanged;
            iSaveTitleAction = aSaveTitleAction;
            iDeleteSelectedTracksClicked = aDeleteSelectedTracksClicked;
            iDeleteContainerClicked = aDeleteContainerClicked;
        }

        public LargeIconButtonWidget DeleteSelectedTracksButton
        {
            get
            {
                return iDeleteSelectedTracksButton;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // The position helper and the album's actions are disposed after the base, since they
            // were created separately and are not owned by the container.
            iPosition.Dispose();
            if (iAlbumActions != null)
            {
                iAlbumActions.Dispose();
            }
        }

        /// <summary>
        /// Re-checks the description for overflow, which may add or remove the arrow through
        /// OnOverflow, and re-fits the artwork. HideSpinner and the Description setter both call
        /// it.
        /// </summary>
        public void Refresh()
        {
            iDescriptionLabel.TriggerOverflowEvent();
            iPosition.Refresh();
        }

        #region IView implementation

        /// <summary>
        /// Always reads 0, and writes are ignored.
        /// </summary>
        public int ScrollPosition
        {
            get { return 0; }
            set { return; }
        }

        public void PreserveScrollPositionBeforeHide()
        {
            return; // not implemented
        }

        public void ShowSpinner()
        {
            iSpinner.Visible = true;
            iHeaderContainer.Visible = false;
        }

        /// <summary>
        /// Refresh follows the swap, so the overflow and image fit are measured once the details
        /// are visible.
        /// </summary>
        public void HideSpinner()
        {
            iSpinner.Visible = false;
            iHeaderContainer.Visible = true;
            Refresh();
        }

        /// <summary>
        /// Triggers when show more is toggled or overflow state changes (used for hiding accordion arrows) 
        /// </summary>
        public event EventHandler<AccordionEventArgs> TextStateChanged
        {
            // Handlers are invoked only from ToggleDescription. The argument is true when the
            // accordion has just collapsed.
            add
            {
                iTextStateChanged += value;
            }
            remove
            {
                iTextStateChanged -= value;
            }
        }
        
        public string ImageUri
        {
            get
            {
                return iImageUri;
            }
            // A null value hides the artwork and keeps the previous picture loaded. Any other
            // value is loaded and shown, and the getter returns the stored value, not what
            // actually loaded.
            set
            {
                iImageUri = value;
                if (value == null)
                {
                    iImageContainer.Visible = false;
                }
                else
                {
                    iImage.Uri = iImageUri;
                    iImageContainer.Visible = true;
                }
            }
        }

        public string Title
        {
            get
            {
                // An empty title reads back as "()", because the setter writes the placeholder
                // into the label.
                return iTitleLabel.Text;
            }
            set
            {
                // We don't want to display empty titles in the label, but we do want them in the textbox.
                string safeValue = value ?? String.Empty;

                iTitleLabel.Text = safeValue;
                iTitleEditBox.Text = safeValue;

                if (iTitleLabel.Text == string.Empty)
                {
                    iTitleLabel.Text = "()";
                }
            }
        }

        public string SubTitle
        {
            get
            {
                return iSubTitle;
            }
            set
            {
                // Null becomes empty. The value is stored for the getter and pushed to the label
                // through the iSetSubTitle shim.
                string safeValue = value ?? String.Empty;
                
                iSubTitle = safeValue;
                iSetSubTitle(safeValue);
            }
        }

        public string Description
        {
            get
            {
                return iDescriptionLabel.Text;
            }
            set
            {
                // New HTML must have its links stripped again, and Refresh re-checks overflow for
                // the new text.
                string safeValue = value ?? String.Empty;

                iDescriptionLabel.Text = safeValue;
                iDescriptionLabel.RemoveLinks();
                Refresh();
            }
        }

        #endregion

        #region Virtual methods

        /// <summary>
        /// Overrides must assign iSetSubTitle, because the SubTitle setter calls it. This base
        /// version captures the label in the shim closure.
        /// </summary>
        protected virtual IControl CreateSubheader()
        {
            var subTitleLabel = iHandlers.HandlerOhJ.CreateLabel(string.Empty)
                .WithClass("view-album-title-subtext", "common-text common-text-strong", "ellipsis"); ;



            // Create a shim function for dynamic assignment of SubTitle.
            iSetSubTitle = (value) => subTitleLabel.Text = value;

            var subHeaderContainer = iHandlers.HandlerOhJ.CreateContainer();
            subHeaderContainer.Add(subTitleLabel);
            
            return subHeaderContainer;
        }

        #endregion

        /// <summary>
        /// When the text first overflows, the label is restyled as a link, made clickable and the
        /// arrow is appended. Later overflow reports do nothing while the arrow exists. When the
        /// text fits, a collapsed accordion has its arrow and handlers removed.
        /// </summary>
        private void OnOverflow(Object sender, EventArgs args)
        {
            var label = (JHtmlLabel)sender;

            if (label.Overflowed)
            {
                if (iArrow == null)
                {
                    label.RemoveClass("common-text");
                    label.WithClass("common-link");
                    label.Vclick += OnDescriptionClicked;

                    iArrow = iHandlers.HandlerOhJ.CreateLabel(string.Empty)
                        .WithClass("arrow", "common-link", "icon-arrow-down");
                    iArrow.Vclick += OnDescriptionClicked;
                    iAccordion.Add(iArrow);
                }
            }
            else
            {
                if (iArrow != null)
                {
                    // Don't hide and show an open accordion.
                    if (!iAccordion.Expanded)
                    {
                        // Handlers are detached before the arrow is dropped, so a later overflow
                        // does not attach a second copy to the label.
                        label.Vclick -= OnDescriptionClicked;
                        iArrow.Vclick -= OnDescriptionClicked;

                        label.RemoveClass("common-link");
                        label.WithClass("common-text");

                        Helper.FindAndRemoveChild(iAccordion, iArrow);

                        iArrow = null;
                    }
                    else
                    {
                        // Instead, display the "show less"-friendly accordion.
                        ToggleDescription();
                    }
                }
            }
        }

        private void OnDescriptionClicked(Object sender, EventArgs args)
        {
            ToggleDescription();
        }

        /// <summary>
        /// Only reached while iArrow is set, from a click on the arrow or the label, or from
        /// OnOverflow, so the arrow class changes here never see null.
        /// </summary>
        private void ToggleDescription()
        {
            if (iAccordion.Expanded)
            {
                iDescriptionLabel.RemoveClass("description-text-expanded");
                iAccordion.Toggle();
                iArrow.RemoveClass("arrow-opened", "icon-arrow-up");
                iArrow.AddClass("arrow-closed", "icon-arrow-down");
            }
            else
            {
                // Builds JavaScript that returns the label's scroll height plus 150 in pixels. For
                // example, a scrollHeight of 400 gives "550px", computed in the browser when the
                // accordion opens. The doubled braces escape string.Format.
                var scrollExpression = string.Format("function() {{ return ({0}[0].scrollHeight + 150) + 'px'; }}",
                    iDescriptionLabel.Id.JquerySelector());

                iAccordion.Toggle(true, scrollExpression);
                iDescriptionLabel.AddClass("description-text-expanded");
                iArrow.RemoveClass("arrow-closed", "icon-arrow-down");
                iArrow.AddClass("arrow-opened", "icon-arrow-up");
            }

            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot leave a null to invoke.
            var textStateChanged = iTextStateChanged;
            if (textStateChanged != null)
            {
                textStateChanged(this, new AccordionEventArgs(!iAccordion.Expanded));
            }
        }
    }

    /// <summary>
    /// Adds a program actions widget for some TuneIn albums and keeps a handle to whichever widget
    /// was built, for SetPlayState.
    /// </summary>
    public class TuneInEndpointContainerViewHeader : EndpointContainerViewHeader
    {
        private TrackActionsWidget iActionWidget;
        
        public TuneInEndpointContainerViewHeader(AppTab aAppTab, IWatchable<IRoomController> aWatchableCurrentRoom,
            IProxyMediaEndpoint aProxyMediaEndpoint,
            IMediaDatum aMediaDatum, uint aImageSize, IPlaylistsController aPlaylists,
            IMediaEndpointFavouritesManager aFavouritesManager,
            JScroller aParentScroller, Action<IMediaDatum> aShowMetadata) :
            base(aAppTab, aWatchableCurrentRoom, aProxyMediaEndpoint, aMediaDatum, aImageSize, aPlaylists,
            aFavouritesManager, aParentScroller, aShowMetadata)
        {
           
        }

        public void SetPlayState(List<IMediaDatum> iDatums)
        {
            // iActionWidget is set only when CreateTracksWidget built a widget, so this needs an
            // album datum. The datums are applied with false, unlike the initial single-datum
            // call.
            iActionWidget.SetMediaDatums(iDatums, false);
        }

        /// <summary>
        /// Runs inside the base constructor. For TuneIn datums it scans the type tags itself and
        /// picks either the program widget or the base widget for each Album tag.
        /// </summary>
        protected override void CreateTracksWidget(IMediaDatum aMediaDatum,
            IProxyMediaEndpoint aProxyMediaEndpoint, JContainer controlsContainer, IMediaEndpointFavouritesManager aFavouritesManager, Action<IMediaDatum> iShowMetadata)
        {
            // Different controls for radio episodes and programs
            if (aMediaDatum != null)
            {
                if (aProxyMediaEndpoint.Id == TuneInService.kServiceId)
                {
                    // The program widget replaces the default one only for an album whose image
                    // type begins with "p"; any other album gets the base widget.
                    foreach (ITag tag in aMediaDatum.Type)
                    {
                        if (tag == iAppTab.Network.TagManager.Audio.Album && aMediaDatum[iAppTab.Network.TagManager.Image.Type].Value.StartsWith("p"))
                        {
                            // Built with the same options as the base widget, but through the
                            // factory's program variant.
                            iAlbumActions = TrackActionsWidgetFactory.CreateProgamtWidget(iAppTab, iParentScroller, aProxyMediaEndpoint, iWatchableCurrentRoom,
                                 iPlaylists, aFavouritesManager, false, "view-album-details-track-actions", null,
                                 iShowMetadata, null, null);
                            // Kept so SetPlayState can update the program widget later.
                            iActionWidget = iAlbumActions;
                            iAlbumActions.SetMediaDatums(new List<IMediaDatum> { iMediaDatum }, true);
                            iAlbumActions.Container.AddClass("album-actions-widget");
                            controlsContainer.Add(iAlbumActions);
                        }
                        else if (tag == iAppTab.Network.TagManager.Audio.Album)
                        {
                            base.CreateTracksWidget(aMediaDatum, aProxyMediaEndpoint, controlsContainer, aFavouritesManager, iShowMetadata);
                            // The base call sets iAlbumActions, which is copied so SetPlayState
                            // works for ordinary albums too.
                            iActionWidget = iAlbumActions;
                        }
                    }
                }
            }
            else
            {
                base.CreateTracksWidget(aMediaDatum, aProxyMediaEndpoint, controlsContainer, aFavouritesManager, iShowMetadata);
            }
        }
    }
}

/*
 * Builds a track-actions control for a set of media datums. It has top-level Play Now and Play
 * Later buttons, plus a 'More' disclosure button that opens a dialog with play, add-to, favourite
 * and details actions. Bindings to the current room, that room's playlist and source, and the
 * playlists controller set flags. EvaluateButtonStates combines those flags into each button's
 * disabled state. A click goes through QueueSelected or the add-to dialog and its track collector,
 * and ends in ShowMessage, which closes the disclosure dialog, reports completion and shows a
 * toast. SetMediaDatums supplies the datums every action works on, and Dispose releases dialogs,
 * bindings and the container once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telreRen;
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.TuneIn;
using CyreTro.Runner.Framework;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Services;

namespace Peldevio.KazooLib.Widgets
{
    /// <summary>
    /// Implements IControl through Id and Container; iContainer is created in the constructor and
    /// disposed in Dispose.
    /// </summary>
    public class TrackActionsWidget : IControl, IDisposable
    {
        /// <summary>
        /// These three values are passed only to the disclosure button's constructor as its message
        /// visible, fade-in and fade-out times.
        /// </summary>
        private const uint kMessageVisibleTime = 700;
        private const uint kMessageFadeIn = 100;
        private const uint kMessageFadeOut = 200;

        /// <summary>
        /// Provides the InsertAvailable flag that gates the Add-to button, and the track collectors
        /// used when adding to a playlist.
        /// </summary>
        private readonly IPlaylistsController iPlaylists = null;

        /// <summary>
        /// Created once in the constructor and disposed only in Dispose, unlike the per-room
        /// bindings.
        /// </summary>
        private readonly CyreTro.Os.App.Binding<bool> iBindingPlaylistsInsertAvailable;

        /// <summary>
        /// When null, CanShowDetails returns false, so no details button is ever offered.
        /// </summary>
        private readonly Action<IMediaDatum> iShowDetailsView;
        /// <summary>
        /// Invoked through NotifyCompleted whenever an action finishes, including after every toast
        /// from ShowMessage.
        /// </summary>
        private readonly Action iActionCompleted;
        private readonly Action iActionDisclosureShown;
        /// <summary>
        /// Applied to this widget's container and also passed to each TrackActionsDialog.
        /// </summary>
        private readonly String iCssClass;

        protected readonly IMediaEndpointFavouritesManager iFavouritesManager;
        protected readonly Action iToggleFavouritesAction;
        protected readonly TrackSingleButtonWidgetFactory iTrackSingleButtonFactory;

        protected readonly AppTab iAppTab;
        protected IContainerControl iContainer;
        /// <summary>
        /// Handed to TrackActionsDialog when the disclosure dialog is shown.
        /// </summary>
        private CyreTro.Org.JScroller iParentScroller;

        private readonly TabHandlers iHandlers;

        /// <summary>
        /// Both bindings are replaced whenever the current room changes and are null while the room
        /// is RoomController.Empty.
        /// </summary>
        private CyreTro.Os.App.Binding<IRoomController> iCurrentRoomBinding = null;
        private CyreTro.Os.App.Binding<ITopologySource> iSourceBinding = null;

        /// <summary>
        /// Set by the room binding; QueueSelected compares it with RoomController.Empty before
        /// queueing anything.
        /// </summary>
        private IRoomController iRoomController = null;
        private bool iDisposed;

        protected readonly IProxyMediaEndpoint iMediaEndpoint = null;
        /// <summary>
        /// Decides whether the disclosure button sits beside the top-level play buttons or directly
        /// in the outer container.
        /// </summary>
        protected readonly bool iIncludeDisclosureButtonInTopLevelContainer;

        // Main view buttons
        protected TrackSingleButtonWidget iPlayButton = null;
        /// <summary>
        /// The play, play-next, play-later and add-to fields point at the buttons built for the
        /// most recent disclosure dialog. DisposeDisclosureDialog nulls only iPlayNextButton and
        /// iAddToButton, so EvaluateButtonStates skips those two until the dialog is rebuilt.
        /// </summary>
        protected TrackSingleButtonWidget iPlayNextButton = null;
        protected TrackSingleButtonWidget iPlayLaterButton = null;
        /// <summary>
        /// Created once in CreateControls and kept for the widget's lifetime.
        /// </summary>
        protected TrackSingleButtonWidget iTopLevelPlayButton = null;
        protected TrackSingleButtonWidget iTopLevelPlayLaterButton = null;
        protected TrackSingleButtonWidget iDisclosureButton = null;

        // Side menu buttons
        protected TrackSingleButtonWidget iAddToButton = null;

        /// <summary>
        /// The button whose spinner ShowMessage hides when a result arrives. Each click handler
        /// sets it before starting its action.
        /// </summary>
        protected TrackSingleButtonWidget iCurrentTrackSingleButtonWidget;

        /// <summary>
        /// Null until SetMediaDatums is called. Queue, favourite and details actions all read this
        /// sequence.
        /// </summary>
        protected IEnumerable<IMediaDatum> iMediaDatums = null;
        /// <summary>
        /// Each factory is run every time the disclosure dialog opens, so the dialog always gets
        /// fresh buttons; factories may return null to omit a button.
        /// </summary>
        protected List<Func<TrackSingleButtonWidget>> iDisclosureButtons = null;
        protected IContainerControl iTopLevelButtonsContainer = null;
        protected AddToFolderDialog iAddToFolderDialog = null;

        /// <summary>
        /// True when the current datums can be played (see SetMediaDatums); gates every play and
        /// add-to button.
        /// </summary>
        protected bool iCanPlayDatum;
        private bool iAddToControlEnabled = true;

        #region IControl Members

        /// <summary>
        /// Binding to the current room's playlist InsertAvailable; recreated per room and cleared
        /// when the room changes.
        /// </summary>
        private CyreTro.Os.App.Binding<bool> iBindingInsertAvailable;
        private bool iRoomInsertAvailable;
        private AddToPlaylistDialog iAddToPlaylistDialog;
        private TrackActionsDialog iDisclosureDialog;

        private bool iPlayControlsEnabled;
        private bool iPlaylistsInsertAvailable;
        /// <summary>
        /// True only while the current room's source type is "Playlist"; it additionally gates Play
        /// Next.
        /// </summary>
        private bool iPlayNextAvailable;

        /// <summary>
        /// Remembered when a playlist is chosen or created so the collector's success message can
        /// name it.
        /// </summary>
        private string iPlaylistTitle;

        /// <summary>
        /// CreateControls runs before any binding is created, so the top-level buttons already
        /// exist when a binding callback calls EvaluateButtonStates.
        /// </summary>
        public TrackActionsWidget(AppTab aAppTab, JScroller aParentScroller, IProxyMediaEndpoint aMediaEndpoint, IWatchable<IRoomController> aWatchableCurrentRoom, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager, bool aIncludeDisclosureButtonInTopLevelContainer, string aCssClass, Action aFavouritesToggled, Action<IMediaDatum> aShowDetailsView, Action aActionDisclosureShown, Action aActionCompleted)
        {
            iAppTab = aAppTab;
            iParentScroller = aParentScroller;
            iMediaEndpoint = aMediaEndpoint;
            iHandlers = aAppTab.TabHandler;
            iFavouritesManager = aFavouritesManager;
            iIncludeDisclosureButtonInTopLevelContainer = aIncludeDisclosureButtonInTopLevelContainer;
            iShowDetailsView = aShowDetailsView;
            iActionDisclosureShown = aActionDisclosureShown;
            iActionCompleted = aActionCompleted;

            iContainer = iHandlers.Handler.CreateContainer().WithClass("widget-track-actions").WithClass(aCssClass);

            iPlaylists = aPlaylists;
            iToggleFavouritesAction = aFavouritesToggled;

            iCssClass = aCssClass;

            iAddToControlEnabled = true;

            iPlayControlsEnabled = true;

            iRoomInsertAvailable = false;
            iPlaylistsInsertAvailable = false;

            iTrackSingleButtonFactory = new TrackSingleButtonWidgetFactory(aAppTab);
            CreateControls();

            // On each room change, the previous room's bindings are dropped and both room flags
            // reset to false. This keeps the play buttons disabled until the new room reports its
            // state.
            iCurrentRoomBinding = new CyreTro.Os.App.Binding<IRoomController>(aWatchableCurrentRoom, aRoom => {
                iRoomController = aRoom;

                if (iBindingInsertAvailable != null)
                {
                    iBindingInsertAvailable.Dispose();
                    iBindingInsertAvailable = null;
                }

                if (iSourceBinding != null)
                {
                    iSourceBinding.Dispose();
                    iSourceBinding = null;
                }

                iRoomInsertAvailable = false;
                iPlayNextAvailable = false;
                EvaluateButtonStates();

                // For the empty room no bindings are made, so the room flags stay false and all
                // play buttons stay disabled.
                if (aRoom != RoomController.Empty)
                {
                    iBindingInsertAvailable = new CyreTro.Os.App.Binding<bool>(aRoom.Playlist.InsertAvailable, insertAvailable =>
                    {
                        iRoomInsertAvailable = insertAvailable;
                        EvaluateButtonStates();
                    });
                    iSourceBinding = new CyreTro.Os.App.Binding<ITopologySource>(aRoom.StandardRoom.Source, s =>
                    {
                        // Play Next is only allowed when the room's source is a playlist; any
                        // other source type sets the flag false.
                        iPlayNextAvailable = s.Type == "Playlist";
                        EvaluateButtonStates();
                    });
                }
            });

            iBindingPlaylistsInsertAvailable = new CyreTro.Os.App.Binding<bool>(iPlaylists.InsertAvailable, insertAvailable =>
            {
                iPlaylistsInsertAvailable = insertAvailable;
                EvaluateButtonStates();
            });

            // Paired with TempLogging_InsertAvailableWatcherRemoved in Dispose.
            iPlaylists.TempLogging_InsertAvailableWatcherAdded(this, aCssClass);
        }

        public void Show()
        {
            iContainer.Visible = true;
        }

        public void Hide()
        {
            iContainer.Visible = false;
        }

        public void ToggleTopLevelButtonsVisibility(bool aVisible)
        {
            iTopLevelButtonsContainer.Visible = aVisible;
        }

        /// <summary>
        /// Null buttons are skipped, so this can run before the disclosure dialog has built its
        /// buttons. Example: room insert true, play controls true, playable datum true, play-next
        /// false gives enabled Play Now and Play Later and a disabled Play Next. The Add-to spinner
        /// follows iPlaylistsInsertAvailable alone, whatever the other flags are.
        /// </summary>
        protected void EvaluateButtonStates()
        {
            if (iTopLevelPlayButton != null)
            {
                iTopLevelPlayButton.Container.Disabled = (iRoomInsertAvailable && iPlayControlsEnabled && iCanPlayDatum) ? false : true;
            }
            if (iTopLevelPlayLaterButton != null)
            {
                iTopLevelPlayLaterButton.Container.Disabled = (iRoomInsertAvailable && iPlayControlsEnabled && iCanPlayDatum) ? false : true;
            }
            if (iPlayButton != null)
            {
                iPlayButton.Container.Disabled = (iRoomInsertAvailable && iPlayControlsEnabled && iCanPlayDatum) ? false : true;
            }
            if (iPlayNextButton != null)
            {
                iPlayNextButton.Container.Disabled = (iRoomInsertAvailable && iPlayControlsEnabled && iCanPlayDatum && iPlayNextAvailable) ? false : true;
            }
            if (iPlayLaterButton != null)
            {
                iPlayLaterButton.Container.Disabled = (iRoomInsertAvailable && iPlayControlsEnabled && iCanPlayDatum) ? false : true;
            }
            if (iAddToButton != null)
            {
                iAddToButton.Container.Disabled = (iAddToControlEnabled && iPlaylistsInsertAvailable && iCanPlayDatum) ? false : true;

                if (iPlaylistsInsertAvailable == false)
                {
                    iAddToButton.ShowSpinner();
                }
                else
                {
                    iAddToButton.HideSpinner();
                }
            }
        }

        /// <summary>
        /// Open dialogs are disposed first because their buttons were built for the previous
        /// datums.
        /// </summary>
        public virtual void SetMediaDatums(IEnumerable<IMediaDatum> aMediaDatums, bool aForceEnableControls)
        {
            // ensure any dialogs relevant to history items are disposed...
            DisposeAddToDialog();
            DisposeDisclosureDialog();

            iMediaDatums = aMediaDatums;

            // Playable when forced or when any datum carries an audio URI tag. Example: two
            // datums, one with a URI, gives true; an empty sequence without force gives false.
            iCanPlayDatum = aForceEnableControls;
            foreach (IMediaDatum datum in iMediaDatums)
            {
                if (datum[iAppTab.Network.TagManager.Audio.Uri] != null)
                {
                    iCanPlayDatum = true;
                }
            }

            EvaluateButtonStates();
        }

        /// <summary>
        /// Write-only; each assignment immediately re-evaluates the button states.
        /// </summary>
        public bool PlayControlsEnabled
        {
            set
            {
                iPlayControlsEnabled = value;
                EvaluateButtonStates();
            }
        }

        /// <summary>
        /// Write-only; gates only the Add-to button, together with playlist insert availability and
        /// playable datums.
        /// </summary>
        public bool AddToControlEnabled
        {
            set
            {
                iAddToControlEnabled = value;
                EvaluateButtonStates();
            }
        }

        /// <summary>
        /// Virtual so subclasses can build a different layout. The top-level buttons are built once
        /// here, while the disclosure buttons are only described as factories and built when the
        /// dialog opens.
        /// </summary>
        protected virtual void CreateControls()
        {
            iDisclosureButtons = new List<Func<TrackSingleButtonWidget>>();

            // Create top level container for play buttons
            iTopLevelButtonsContainer = iAppTab.TabHandler.Handler.CreateContainer().WithClass("widget-track-actions-topcontainer");
            iContainer.Add(iTopLevelButtonsContainer);

            // Create main level play button (no add-to dialog)
            iTopLevelPlayButton = CreatePlayNowButton();
            iTopLevelButtonsContainer.Add(iTopLevelPlayButton);

            // Create Play later button on top level container for media endpoints
            iTopLevelPlayLaterButton = CreatePlayLaterButton();
            iTopLevelButtonsContainer.Add(iTopLevelPlayLaterButton);

            // Functions used by disclosure button to generate track actions buttons
            iDisclosureButtons.Add(() => { var b = CreatePlayNowButton(); iPlayButton = b; return b; });
            iDisclosureButtons.Add(() => { var b = CreatePlayNextButton(); iPlayNextButton = b; return b; });
            iDisclosureButtons.Add(() => { var b = CreatePlayLaterButton(); iPlayLaterButton = b; return b; });
            iDisclosureButtons.Add(() => { var b = CreateAddToButton(); iAddToButton = b; return b; });
            // The favourite and details factories can return null; ShowDisclosureDialog filters
            // those out.
            iDisclosureButtons.Add(() => { var b = CreateFavouriteButton(); return b; });
            iDisclosureButtons.Add(() => CreateDetailsButton());

            // Create the disclosure (i.e. 'More' caret) button
            iDisclosureButton = CreateDisclosureButton(iDisclosureButtons);

            // The disclosure button goes in exactly one of the two containers.
            if (iIncludeDisclosureButtonInTopLevelContainer)
            {
                iTopLevelButtonsContainer.Add(iDisclosureButton);
            }
            else
            {
                iContainer.Add(iDisclosureButton);
            }
        }

        /// <summary>
        /// The local is assigned after the factory returns, and the click lambda reads it at click
        /// time, so it refers to the created button. QueueSelected(true, false) means play now.
        /// </summary>
        protected virtual TrackSingleButtonWidget CreatePlayNowButton()
        {
            TrackSingleButtonWidget playButton = null;
            playButton = iTrackSingleButtonFactory.CreatePlayNowButton("Play Now", () => {
                iCurrentTrackSingleButtonWidget = playButton;
                QueueSelected(true, false);
            });
            return playButton;
        }

        /// <summary>
        /// QueueSelected(false, true) selects play next.
        /// </summary>
        protected virtual TrackSingleButtonWidget CreatePlayNextButton()
        {
            TrackSingleButtonWidget playButton = null;
            playButton = iTrackSingleButtonFactory.CreatePlayNextButton("Play Next", () => {
                iCurrentTrackSingleButtonWidget = playButton;
                QueueSelected(false, true);
            });
            return playButton;
        }

        /// <summary>
        /// QueueSelected(false, false) selects play later.
        /// </summary>
        protected virtual TrackSingleButtonWidget CreatePlayLaterButton()
        {
            TrackSingleButtonWidget playButton = null;
            playButton = iTrackSingleButtonFactory.CreatePlayLaterButton("Play Later", () => {
                iCurrentTrackSingleButtonWidget = playButton;
                QueueSelected(false, false);
            });
            return playButton;
        }

        #region add to methods

        /// <summary>
        /// Builds the Add-to button. Clicking closes the disclosure dialog and opens an
        /// AddToPlaylistDialog whose callbacks either create a new playlist or append to an
        /// existing one through a track collector.
        /// </summary>
        protected TrackSingleButtonWidget CreateAddToButton()
        {
            TrackSingleButtonWidget addToButton = null;
            addToButton = iTrackSingleButtonFactory.CreateAddToButton("Add to...", () =>
            {
                // The button is disabled while playlist insert is unavailable, so a click implies
                // it is available.
                Do.Assert(iPlaylists.InsertAvailable.Value);

                addToButton.HideSpinner();

                // The disclosure dialog holding this button is disposed next, so messages go to
                // the disclosure button instead.
                iCurrentTrackSingleButtonWidget = iDisclosureButton;
                DisposeDisclosureDialog();

                // Shared by the dialog callbacks. Once collecting starts, the collector's success
                // or failure path reports completion through ShowMessage.
                var collectingTracks = false;

                iAddToPlaylistDialog = new AddToPlaylistDialog(
                    iAppTab,
                    iPlaylists,
                    (title) =>
                    {
                        collectingTracks = true;
                        iAddToPlaylistDialog.ShowSpinner();

                        iPlaylistTitle = title;

                        // New-playlist path: the typed title is used both for creation and for the
                        // result message.
                        CreateTrackCollector().Create(title);
                    },
                    (playlist) =>
                    {
                        collectingTracks = true;
                        iAddToPlaylistDialog.ShowSpinner();

                        Do.Assert(playlist.MediaDatum[iAppTab.Network.TagManager.Playlist.Title] != null);
                        iPlaylistTitle = playlist.MediaDatum[iAppTab.Network.TagManager.Playlist.Title].Value;
                        if (String.IsNullOrEmpty(iPlaylistTitle))
                        {
                            // An empty playlist title is replaced so the added-tracks message
                            // still shows a name.
                            iPlaylistTitle = "()";
                        }

                        CreateTrackCollector().Append(playlist);
                    },
                    () =>
                    {
                        // Completion is reported here only when the dialog closes without starting
                        // a collection; otherwise ShowMessage reports it later.
                        if (collectingTracks == false)
                        {
                            NotifyCompleted();
                        }

                        DisposeAddToDialog();
                    });
            });

            EvaluateButtonStates();
            return addToButton;
        }
        #endregion

        /// <summary>
        /// False when the endpoint is not registered with the favourites manager or no datums are
        /// set. Otherwise every datum must be favouritable. Example: three datums where one cannot
        /// be favourited gives false; an empty sequence gives true.
        /// </summary>
        protected bool CanFavourite()
        {
            var canFavourite = false;
            if (iFavouritesManager.IsRegistered(iMediaEndpoint))
            {
                canFavourite = true;
                if (iMediaDatums == null)
                {
                    return false;
                }
                foreach (IMediaDatum datum in iMediaDatums)
                {
                    canFavourite &= iFavouritesManager.CanFavourite(datum);
                }
            }
            return canFavourite;
        }

        /// <summary>
        /// Returns null when favouriting is not possible, which removes the button from the dialog.
        /// </summary>
        protected virtual TrackSingleButtonWidget CreateFavouriteButton()
        {
            TrackSingleButtonWidget favouritesButton = null;

            if (CanFavourite())
            {
                // Shown as starred only if every datum is already favourited; one unstarred datum
                // makes the button offer Favourite.
                var isStarred = true;
                foreach (IMediaDatum datum in iMediaDatums)
                {
                    isStarred &= iFavouritesManager.IsFavourited(datum);
                }

                favouritesButton = iTrackSingleButtonFactory.CreateFavouriteButton(isStarred, () =>
                {
                    // The new state is applied to every datum. The UI is updated once, when the
                    // completion counter reaches the datum count. Example: with 3 datums, only the
                    // third completion callback closes the dialog and restyles the button.
                    isStarred = !isStarred;
                    var counter = 0;
                    foreach (var datum in iMediaDatums)
                    {
                        iFavouritesManager.ToggleFavourited(datum, isStarred, () =>
                        {
                            counter++;
                            if (counter == iMediaDatums.Count())
                            {
                                DisposeDisclosureDialog();
                                NotifyCompleted();

                                if (isStarred)
                                {
                                    favouritesButton.Container.AddClass("favourites-starred");
                                }
                                else
                                {
                                    favouritesButton.Container.RemoveClass("favourites-starred");
                                }

                                favouritesButton.HideSpinner();
                                favouritesButton.ToggleCssClass("icon-Starred", isStarred);
                                favouritesButton.ToggleCssClass("icon-Star", !isStarred);
                                // The label offers the opposite of the current state.
                                favouritesButton.SetLabel(isStarred ? "Unfavourite" : "Favourite");

                                if (iToggleFavouritesAction != null)
                                {
                                    iToggleFavouritesAction();
                                }
                            }
                        });
                    }
                });
            }

            return favouritesButton;
        }

        /// <summary>
        /// Details are offered only for exactly one datum with a non-null details callback that is
        /// not a container. Its type list must be empty or hold exactly one album, album-title or
        /// playlist type. Example: a datum typed only Album passes; one whose Id contains
        /// "type=Container" fails.
        /// </summary>
        protected bool CanShowDetails()
        {
            // only add ‘View Details’ if there is exactly one datum in total
            if (iMediaDatums == null || iMediaDatums.Count() != 1)
            {
                return false;
            }

            // only add 'View Details' for certain mediadatums
            var datum = iMediaDatums.Single();
            var isContainer = datum != null && datum.Id != null && datum.Id.Contains("type=Container");
            return iShowDetailsView != null && datum != null && !isContainer && (datum.Type.Count() == 0 ||
                (datum.Type.Count() == 1 &&
                (datum.Type.Contains(iAppTab.Network.TagManager.Audio.Album) ||
                datum.Type.Contains(iAppTab.Network.TagManager.Audio.AlbumTitle) ||
                datum.Type.Contains(iAppTab.Network.TagManager.Playlist.Playlist))));
        }

        /// <summary>
        /// Returns null when CanShowDetails is false. The click closes the dialog and reports
        /// completion before opening the details view for that datum.
        /// </summary>
        protected TrackSingleButtonWidget CreateDetailsButton()
        {
            TrackSingleButtonWidget detailsButton = null;

            if (CanShowDetails())
            {
                var datum = iMediaDatums.Single();
                var type = Helper.GetDetailsType(iAppTab.Network.TagManager, datum);
                detailsButton = iTrackSingleButtonFactory.CreateDetailsButton(type, () =>
                {
                    detailsButton.HideSpinner();
                    DisposeDisclosureDialog();
                    NotifyCompleted();
                    iShowDetailsView(datum);
                });
            }

            return detailsButton;
        }

        /// <summary>
        /// Built directly rather than through the factory, using this class's message timing
        /// constants. The button-function argument is not read here; the dialog uses
        /// iDisclosureButtons.
        /// </summary>
        protected TrackSingleButtonWidget CreateDisclosureButton(IEnumerable<Func<TrackSingleButtonWidget>> aButtonFunctions)
        {
            TrackSingleButtonWidget disclosureButton = null;

            disclosureButton = new TrackSingleButtonWidget(iAppTab, String.Empty, "icon-More", () =>
            {
                disclosureButton.HideSpinner();
                NotifyDisclosureShown();
                // States are re-evaluated after the dialog is shown so the newly built dialog
                // buttons pick up the current enable flags.
                ShowDisclosureDialog(disclosureButton);

                EvaluateButtonStates();
            }, kMessageVisibleTime, kMessageFadeIn, kMessageFadeOut);

            disclosureButton.Container.AddClass("disclosure");

            return disclosureButton;
        }

        /// <summary>
        /// Any existing dialog is disposed first. The query is deferred, so the button factories
        /// run when the sequence is enumerated, not at this line.
        /// </summary>
        private void ShowDisclosureDialog(IControl aAnchor)
        {
            DisposeDisclosureDialog();
            var track_actions =
                from f in iDisclosureButtons
                select f()
                into b
                where b != null
                select b;
            iDisclosureDialog = new TrackActionsDialog(iAppTab, iParentScroller, aAnchor, iCssClass, () => DisposeDisclosureDialog(), track_actions);
        }

        /// <summary>
        /// Closes the add-to dialogs, then reports the given text as a non-error toast.
        /// </summary>
        protected void CloseFolderDialog(string aMessage)
        {
            DisposeAddToDialog();
            ShowMessage(aMessage, false);
        }

        #region folder dialog methods

        /// <summary>
        /// Collects the current datums for the endpoint. On success, it reports the count added to
        /// iPlaylistTitle; on failure, it shows an error toast. Both outcomes close the add-to
        /// dialog first.
        /// </summary>
        private IPlaylistTrackCollector CreateTrackCollector()
        {
            return iPlaylists.CreateTrackCollector(iMediaEndpoint, iMediaDatums,
            (uint count) =>
            {
                DisposeAddToDialog();
                ShowMessage(Helper.FormatAddedTracksMessage((int)count, iPlaylistTitle), false);
            },
            () =>
            {
                DisposeAddToDialog();
                ShowMessage("Failed to add tracks", true);
            }
            );
        }

        #endregion

        public string Id
        {
            get { return iContainer.Id; }
        }

        public IContainerControl Container
        {
            get { return iContainer; }
        }

        private void SetMessage(String aMessage)
        {
            iCurrentTrackSingleButtonWidget.SetMessage(aMessage);
        }

        /// <summary>
        /// Disposes whichever add-to dialogs are open and clears their fields; safe to call
        /// repeatedly because of the null checks.
        /// </summary>
        protected virtual void DisposeAddToDialog()
        {
            if (iAddToPlaylistDialog != null)
            {
                iAddToPlaylistDialog.Dispose();
                iAddToPlaylistDialog = null;
            }
            if (iAddToFolderDialog != null)
            {
                iAddToFolderDialog.Dispose();
                iAddToFolderDialog = null;
            }
        }

        /// <summary>
        /// The per-dialog button references are cleared before the dialog is disposed, so
        /// EvaluateButtonStates no longer touches them.
        /// </summary>
        protected void DisposeDisclosureDialog()
        {
            iPlayNextButton = null;
            iAddToButton = null;

            if (iDisclosureDialog != null)
            {
                iDisclosureDialog.Dispose();
                iDisclosureDialog = null;
            }
        }

        /// <summary>
        /// A second call throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (iDisposed)
            {
                throw new ObjectDisposedException("Double dispose of TrackSelectedActionsWidget");
            }

            // Dialogs are released first, then the per-room bindings, the playlists binding with
            // its log entry, and the room binding. The container goes last.
            DisposeAddToDialog();
            DisposeDisclosureDialog();

            if (iBindingInsertAvailable != null)
            {
                iBindingInsertAvailable.Dispose();
                iBindingInsertAvailable = null;
            }

            if (iSourceBinding != null)
            {
                iSourceBinding.Dispose();
                iSourceBinding = null;
            }

            iBindingPlaylistsInsertAvailable.Dispose();
            iPlaylists.TempLogging_InsertAvailableWatcherRemoved(this);

            iCurrentRoomBinding.Dispose();
            iCurrentRoomBinding = null;

            iContainer.Dispose();
            iDisposed = true;
        }
        #endregion

        #region queue methods

        /// <summary>
        /// Datums are filtered through IsSupportedCodec. The inserted count is reported with the
        /// "DS" target name, and errors are shown as error toasts.
        /// </summary>
        private void QueuePlayNow(IEnumerable<IMediaDatum> aDatumList)
        {
            iRoomController.Playlist.Play(iMediaEndpoint, aDatumList, IsSupportedCodec, (int insertedCount) =>
            {
                ShowMessage(Helper.FormatAddedTracksMessage(insertedCount, "DS"), false);
            }, (string errorMessage) =>
            {
                ShowMessage(errorMessage, true);
            });
        }

        /// <summary>
        /// Same reporting as QueuePlayNow, using the playlist's PlayLater operation.
        /// </summary>
        private void QueuePlayLater(IEnumerable<IMediaDatum> aDatumList)
        {
            iRoomController.Playlist.PlayLater(iMediaEndpoint, aDatumList, IsSupportedCodec, (int insertedCount) =>
            {
                ShowMessage(Helper.FormatAddedTracksMessage(insertedCount, "DS"), false);
            }, (string errorMessage) =>
            {
                ShowMessage(errorMessage, true);
            });
        }

        /// <summary>
        /// Same reporting as QueuePlayNow, using the playlist's PlayNext operation.
        /// </summary>
        private void QueuePlayNext(IEnumerable<IMediaDatum> aDatumList)
        {
            iRoomController.Playlist.PlayNext(iMediaEndpoint, aDatumList, IsSupportedCodec, (int insertedCount) =>
            {
                ShowMessage(Helper.FormatAddedTracksMessage(insertedCount, "DS"), false);
            }, (string errorMessage) =>
            {
                ShowMessage(errorMessage, true);
            });
        }

        /// <summary>
        /// Flags map as (true, false) to play now, (false, true) to play next and (false, false) to
        /// play later. Outside TuneIn, aNext takes precedence over aPlay. The empty room stops here
        /// with an error toast.
        /// </summary>
        protected void QueueSelected(bool aPlay, bool aNext)
        {
            if (iRoomController == RoomController.Empty)
            {
                ShowMessage("No room selected", true);
                return;
            }

            var datumList = iMediaDatums;

            // For TuneIn, only the first datum's Image.Type tag decides the path. Show or episode
            // types are queued like ordinary tracks.
            if (iMediaEndpoint.Id == TuneInService.kServiceId)
            {
                IMediaDatum datum = datumList.First();
                if (datum[iAppTab.Network.TagManager.Image.Type] != null)
                {
                    var type = datum[iAppTab.Network.TagManager.Image.Type].Value;
                    if (aNext && type.IsShowOrEpisode())
                    {
                        QueuePlayNext(datumList);
                        return;
                    }
                    if (aPlay && type.IsShowOrEpisode())
                    {
                        QueuePlayNow(datumList);
                        return;
                    }
                    if (!aPlay && !aNext && type.IsShowOrEpisode())
                    {
                        QueuePlayLater(datumList);
                        return;
                    }
                    // Station or episode types not handled above are played directly on the room,
                    // passing the datum's Image.Height tag value. Types matching none of these
                    // checks produce no action and no message.
                    if (type.IsStation() || type.IsEpisode())
                    {
                        iRoomController.StandardRoom.Play(datum[iAppTab.Network.TagManager.Image.Height].Value, datum);
                        ShowMessage("Radio set", false);
                    }
                }
                else
                {
                    // A TuneIn datum without an Image.Type tag cannot be routed, so an error is
                    // shown.
                    ShowMessage("Unable to play", true);
                }
            }
            else
            {
                if (aNext == true)
                {
                    QueuePlayNext(datumList);
                }
                else
                {
                    if (aPlay == true)
                    {
                        QueuePlayNow(datumList);
                    }
                    else
                    {
                        QueuePlayLater(datumList);
                    }
                }
            }
        }
        #endregion

        #region notify methods

        /// <summary>
        /// Called when the disclosure button is clicked, before the dialog is shown.
        /// </summary>
        private void NotifyDisclosureShown()
        {
            if (iActionDisclosureShown != null)
            {
                iActionDisclosureShown();
            }
        }

        /// <summary>
        /// The completion callback is optional; nothing happens when it is null.
        /// </summary>
        protected void NotifyCompleted()
        {
            if (iActionCompleted != null)
            {
                iActionCompleted();
            }
        }

        /// <summary>
        /// Every action result goes through here. It closes the disclosure dialog, stops the
        /// current button's spinner, reports completion, then shows a toast over this widget's
        /// container. Errors add the "common-error" class.
        /// </summary>
        protected void ShowMessage(String aMessage, Boolean aError)
        {
            DisposeDisclosureDialog();

            if (iCurrentTrackSingleButtonWidget != null)
            {
                iCurrentTrackSingleButtonWidget.HideSpinner();
            }

            NotifyCompleted();

            var suffix = aError ? "common-error" : "";
            new ToastWidget(iAppTab.TabHandler, iAppTab.Network, iContainer, aMessage, suffix, Config.kToastTimeout, null, null);
        }

        #endregion
        /// <summary>
        /// Rejects a datum only when it has a codec tag but no audio URI; datums without a codec
        /// tag always pass. Example: codec present and URI missing gives false and a log entry.
        /// </summary>
        private bool IsSupportedCodec(IMediaDatum aMediaDatum)
        {
            var codec = aMediaDatum[iAppTab.Network.TagManager.Audio.Codec];
            if (codec != null)
            {
                if (aMediaDatum[iAppTab.Network.TagManager.Audio.Uri] == null)
                {
                    UserLog.Instance.Write("Cannot play track - no uri present.");
                    // Discard track if no Uri present.  Normally happens with local, offline
                    // media.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Binds to the current room and reports its music ProtocolInfo through the action while
        /// music is enabled. It reports an empty string when music is disabled or the room is
        /// empty, and rebinds on every room change.
        /// </summary>
        private class BindingProtocolInfo : IDisposable
        {
            private CyreTro.Os.App.Binding<IRoomController> iBindingRoom;
            private CyreTro.Os.App.Binding<Boolean> iBindingEnabled;

            public BindingProtocolInfo(IWatchable<IRoomController> aWatchable, Action<string> aAction)
            {
                iBindingRoom = new CyreTro.Os.App.Binding<IRoomController>(aWatchable, aRoom => {
                    if (iBindingEnabled != null)
                    {
                        iBindingEnabled.Dispose();
                        iBindingEnabled = null;
                    }

                    if (aRoom != RoomController.Empty)
                    {
                        iBindingEnabled = new CyreTro.Os.App.Binding<Boolean>(aRoom.Music.Enabled, aEnabled => {
                            if (aEnabled)
                            {
                                aAction(aRoom.Music.ProtocolInfo);
                            }
                            else
                            {
                                aAction(String.Empty);
                            }
                        });
                    }
                    else
                    {
                        aAction(String.Empty);
                    }
                });
            }

            #region IDisposable Members

            /// <summary>
            /// Releases the room binding and then any per-room enabled binding.
            /// </summary>
            public void Dispose()
            {
                iBindingRoom.Dispose();

                if (iBindingEnabled != null)
                {
                    iBindingEnabled.Dispose();
                    iBindingEnabled = null;
                }
            }

            #endregion
        }
    }
}

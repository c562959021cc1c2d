/*
 * Builds the action buttons for a TuneIn program: top-level Play All and Play All Later buttons, a
 * favourite button when the item can be favourited, and a disclosure menu with five entries that
 * are created lazily from factory delegates. Clicking a play button records it as the current
 * button and calls QueueSelected with a flag pair that chooses play now, next or later.
 * Favouriting runs through a CredentialsDialog held in iLoginPanelWidget, and adding a new
 * favourite first asks for a folder in an AddToFolderDialog. SetMediaDatums must run after
 * CreateControls, because it adds to iTopLevelButtonsContainer and retries creating the favourite
 * button once a single datum is known.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.TuneIn;
using CyreTro.TuneIn.MediaEndpoint;
using Peldevio.KazooLib.Lib;


namespace Peldevio.KazooLib.Widgets
{
    public class TuneInProgramTrackActionsWidget : TrackActionsWidget
    {
        /// <summary>
        /// The credentials dialog that is currently open, or null; the favourite click handler sets
        /// it and CloseLoginDialog clears it.
        /// </summary>
        CredentialsDialog iLoginPanelWidget;
        /// <summary>
        /// Null until CreateFavouriteButton returns a button; SetMediaDatums retries creation only
        /// while it is null, so these two paths add the button to the container at most once.
        /// </summary>
        TrackSingleButtonWidget iFavouritesButton;

        public TuneInProgramTrackActionsWidget(AppTab aAppTab, JScroller aParentScroller, IProxyMediaEndpoint aMediaEndpoint, IWatchable<IRoomController> aWatchableCurrentRoom, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager, bool aIncludeDisclosureButtonInTopLevelContainer, string aCssClass,
            Action aFavouritesToggled, Action<IMediaDatum> aShowDetailsView, Action aActionDisclosureShown, Action aActionCompleted)
            : base(aAppTab, aParentScroller, aMediaEndpoint, aWatchableCurrentRoom, aPlaylists, aFavouritesManager, aIncludeDisclosureButtonInTopLevelContainer, aCssClass, aFavouritesToggled, aShowDetailsView, aActionDisclosureShown, aActionCompleted)
        {}

        /// <summary>
        /// Adds the datum to the chosen folder's id on the endpoint and closes the folder dialog
        /// with a message such as Added to Music for a folder named Music. It then re-evaluates the
        /// button states so they reflect the change.
        /// </summary>
        private void AddTo(IFolder aFolder, ITuneInEndpoint aTuneInEndpoint, IMediaDatum aDatum)
        {
            aTuneInEndpoint.AddTo(aFolder.Id, aDatum);
            CloseFolderDialog(string.Format("Added to {0}", aFolder.Name));

            EvaluateButtonStates();
        }

        /// <summary>
        /// Disposes the open credentials dialog and nulls the field, so a second call does nothing;
        /// each success callback calls it before doing its own work.
        /// </summary>
        private void CloseLoginDialog()
        {
            if (iLoginPanelWidget != null)
            {
                iLoginPanelWidget.Dispose();
                iLoginPanelWidget = null;
            }
        }

        public override void SetMediaDatums(IEnumerable<IMediaDatum> aMediaDatums, bool aForceEnableControls)
        {
            base.SetMediaDatums(aMediaDatums, aForceEnableControls);

            // CreateControls gets null here whenever CanFavourite was false at that point, so
            // creation is retried on each call, after the base update has run, until a button
            // exists.
            if (iFavouritesButton == null)
            {
                iFavouritesButton = CreateFavouriteButton();
                if (iFavouritesButton != null)
                {
                    this.iTopLevelButtonsContainer.Add(iFavouritesButton);
                }
            }

            // Single throws unless aMediaDatums holds exactly one datum. If the playlist-type tag
            // is missing, iCanPlayDatum and the button states are left as they were.
            var playDatum = aMediaDatums.Single()[iAppTab.Network.TagManager.Playlist.PlaylistType];
            if (playDatum != null)
            {
                // bool.Parse accepts only True or False (in any letter case, with surrounding
                // whitespace ignored) and throws on any other tag value.
                iCanPlayDatum = bool.Parse(aMediaDatums.Single()[iAppTab.Network.TagManager.Playlist.PlaylistType].Value);
                EvaluateButtonStates();
                // Disabling happens after EvaluateButtonStates, so that call cannot undo it here;
                // both top-level buttons are null-checked because they exist only after
                // CreateControls has run.
                if (!iCanPlayDatum)
                {
                    if (iTopLevelPlayButton != null)
                    {
                        iTopLevelPlayButton.Container.Disabled = true;
                    }
                    if (iTopLevelPlayLaterButton != null)
                    {
                        iTopLevelPlayLaterButton.Container.Disabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// The order of the adds sets the top-level layout: Play All, Play All Later, the favourite
        /// button if one is built, then the disclosure button when the constructor flag puts it
        /// there.
        /// </summary>
        protected override void CreateControls()
        {
            iDisclosureButtons = new List<Func<TrackSingleButtonWidget>>();

            iTopLevelButtonsContainer = iAppTab.TabHandler.Handler.CreateContainer().WithClass("widget-track-actions-topcontainer");
            this.iContainer.Add(iTopLevelButtonsContainer);

            // top level play now
            iTopLevelPlayButton = CreatePlayNowButton();

            // top level queue now
            iTopLevelPlayLaterButton = CreatePlayLaterButton();

            iTopLevelButtonsContainer.Add(this.iTopLevelPlayButton);
            iTopLevelButtonsContainer.Add(this.iTopLevelPlayLaterButton);

            iFavouritesButton = CreateFavouriteButton();
            if (iFavouritesButton != null)
            {
                this.iTopLevelButtonsContainer.Add(iFavouritesButton);
            }

            // play
            iDisclosureButtons.Add(() =>
            {
                var b = CreatePlayNowButton();
                iPlayButton = b;
                return b;
            }); 

            // enqueue now
            iDisclosureButtons.Add(() =>
            {
                var b = CreatePlayNextButton();
                iPlayNextButton = b;
                return b;
            });

            // enqueue later
            iDisclosureButtons.Add(() =>
            {
                var b = CreatePlayLaterButton();
                iPlayLaterButton = b;
                return b;
            });

            // add to
            iDisclosureButtons.Add(() =>
                {
                    var b = CreateAddToButton();
                    iAddToButton = b;
                    return b;
                });

            // details
            iDisclosureButtons.Add(() => { 
                return CreateDetailsButton();
            });

            // The constructor flag decides whether the disclosure button goes into the top-level
            // container or straight into iContainer; this class never moves it afterwards.
            iDisclosureButton = CreateDisclosureButton(iDisclosureButtons);
            if (iIncludeDisclosureButtonInTopLevelContainer)
            {
                this.iTopLevelButtonsContainer.Add(iDisclosureButton);
            }
            else
            {
                this.iContainer.Add(iDisclosureButton);
            }
        }

        /// <summary>
        /// playButton is declared before the factory call so the click lambda captures the
        /// variable. When a click runs, the variable holds the created button, which then becomes
        /// iCurrentTrackSingleButtonWidget.
        /// </summary>
        protected override TrackSingleButtonWidget CreatePlayNowButton()
        {
            TrackSingleButtonWidget playButton = null;

            playButton = iTrackSingleButtonFactory.CreatePlayNowButton("Play All", () =>
                {
                    iCurrentTrackSingleButtonWidget = playButton;

                    // The three queue buttons differ only in this flag pair: play now passes
                    // true,false, play next passes false,true and play later passes false,false.
                    this.QueueSelected(true, false);
                });

            return playButton;
        }

        protected override TrackSingleButtonWidget CreatePlayNextButton()
        {
            TrackSingleButtonWidget playButton = null;

            playButton = iTrackSingleButtonFactory.CreatePlayNextButton("Play All Next", () =>
                {
                    iCurrentTrackSingleButtonWidget = playButton;

                    this.QueueSelected(false, true);
                });

            return playButton;
        }

        protected override TrackSingleButtonWidget CreatePlayLaterButton()
        {
            TrackSingleButtonWidget playButton = null;

            playButton = iTrackSingleButtonFactory.CreatePlayLaterButton("Play All Later", () =>
                {
                    iCurrentTrackSingleButtonWidget = playButton;

                    this.QueueSelected(false, false);
                });

            return playButton;
        }

        /// <summary>
        /// Returns null when CanFavourite is false. Otherwise it needs exactly one datum (Single
        /// throws otherwise) and an endpoint that casts to ITuneInEndpoint, and it reads the
        /// starred state once. All callbacks below capture isStarred and flip it on success, so a
        /// later click on the same button takes the other branch.
        /// </summary>
        protected override TrackSingleButtonWidget CreateFavouriteButton()
        {
            TrackSingleButtonWidget favouritesButton = null;

            if (CanFavourite())
            {
                IMediaDatum aDatum = iMediaDatums.Single();

                bool isStarred = this.iFavouritesManager.IsFavourited(aDatum);
                ITuneInEndpoint iTuneInEndpoint = (ITuneInEndpoint)iMediaEndpoint;

                favouritesButton = iTrackSingleButtonFactory.CreateFavouriteButton(isStarred, () =>
                {
                    // Not yet starred: the disclosure button, not this one, is recorded as
                    // current, and the menu is closed before a folder picker opens. Choosing a
                    // folder opens the credentials dialog, and only its success callback adds the
                    // datum and marks the button starred.
                    if (!isStarred)
                    {
                        favouritesButton.ShowSpinner();

                        iCurrentTrackSingleButtonWidget = iDisclosureButton;

                        DisposeDisclosureDialog();

                        this.iAddToFolderDialog = new AddToFolderDialog(iAppTab,
                                                                        aFolder =>
                                                                        {
                                                                            // The spinner is shown again for the login step; if
                                                                            // the credentials dialog is cancelled, its cancel
                                                                            // callback hides the spinner and disposes the folder
                                                                            // picker.
                                                                            favouritesButton.ShowSpinner();

                                                                            // show login panel
                                                                            iLoginPanelWidget = new CredentialsDialog(iAppTab, iTuneInEndpoint, () =>
                                                                                {
                                                                                    CloseLoginDialog();

                                                                                    // add
                                                                                    iTuneInEndpoint.AddTo(aFolder.Id, aDatum);

                                                                                    // update icon
                                                                                    isStarred = !isStarred;
                                                                                    // isStarred was false on this path, so after the
                                                                                    // flip it is true: icon-Starred is turned on,
                                                                                    // icon-Star off, and the label is set to
                                                                                    // Unfavourite.
                                                                                    favouritesButton.Container.AddClass("favourites-starred");
                                                                                    favouritesButton.HideSpinner();
                                                                                    favouritesButton.ToggleCssClass("icon-Starred", isStarred);
                                                                                    favouritesButton.ToggleCssClass("icon-Star", !isStarred);
                                                                                    favouritesButton.SetLabel("Unfavourite");

                                                                                    // send event
                                                                                    if (this.iToggleFavouritesAction != null)
                                                                                    {
                                                                                        this.iToggleFavouritesAction();
                                                                                    }

                                                                                    // The folder dialog closes last, with a message such
                                                                                    // as Added to 'Music'.
                                                                                    CloseFolderDialog(string.Format("Added to '{0}'", aFolder.Name));
                                                                                },
                                                                                () =>
                                                                                {
                                                                                    return iTuneInEndpoint.Username;
                                                                                },
                                                                                () =>
                                                                                {
                                                                                    favouritesButton.HideSpinner();
                                                                                    DisposeAddToDialog();
                                                                                });
                                                                        },
                                                                        () =>
                                                                        {
                                                                            // Cancelling the folder picker ends the action
                                                                            // without changing the favourite state.
                                                                            NotifyCompleted();
                                                                            DisposeAddToDialog();
                                                                        }, 
                                                                        iTuneInEndpoint);
                    }
                    else
                    {
                        // Already starred: only credentials are asked for. On success, the flipped
                        // state goes to the favourites manager, and the button is updated inside
                        // its completion callback; for example, true becomes false, so
                        // favourites-starred is removed and the label reads Favourite.
                        iLoginPanelWidget = new CredentialsDialog(iAppTab, iTuneInEndpoint, () =>
                        {
                            CloseLoginDialog();

                            isStarred = !isStarred;
                            iFavouritesManager.ToggleFavourited(aDatum, isStarred, () =>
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
                                                                   favouritesButton.SetLabel(isStarred ? "Unfavourite" : "Favourite");

                                                                   if (this.iToggleFavouritesAction != null)
                                                                   {
                                                                       this.iToggleFavouritesAction();
                                                                   }
                                                               });
                        }, 
                        () =>
                        {
                            return iTuneInEndpoint.Username;
                        },
                        () => 
                        {
                            favouritesButton.HideSpinner();

                            DisposeAddToDialog();
                        });
                    }

                    // Runs when the click handler returns, right after the dialogs have been
                    // constructed; the success callbacks call HideSpinner again themselves.
                    favouritesButton.HideSpinner();
                });
            }

            // Null when favouriting isn't possible; every caller in this class null-checks the
            // result before adding it.
            return favouritesButton;
        }
    }
}

/*
 * Builds the action buttons for a TuneIn station: a top-level Play button, a favourite button when
 * the single item can be favourited, and a disclosure menu with play, favourite and details
 * entries that are built lazily from delegates. Unlike the program widget, SetMediaDatums rebuilds
 * the favourite and disclosure buttons on every call. Each successful favourite change calls
 * SetMediaDatums again with the current datums, so the visible buttons are recreated after every
 * toggle. Favouriting goes through a folder picker, then a credentials dialog held in
 * iLoginPanelWidget, then either AddTo on the endpoint or a toggle through the favourites manager.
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
    public class TuneInStationTrackActionsWidget : TrackActionsWidget
    {
        /// <summary>
        /// The open credentials dialog, or null once CloseLoginDialog has disposed it.
        /// </summary>
        CredentialsDialog iLoginPanelWidget;
        /// <summary>
        /// The favourite button currently in the top-level container; it is replaced on each
        /// SetMediaDatums call and is null when favouriting isn't possible.
        /// </summary>
        TrackSingleButtonWidget iFavouriteButton;

        public TuneInStationTrackActionsWidget(AppTab aAppTab, JScroller aParentScroller, IProxyMediaEndpoint aMediaEndpoint, IWatchable<IRoomController> aWatchableCurrentRoom, IPlaylistsController aPlaylists, IMediaEndpointFavouritesManager aFavouritesManager, bool aIncludeDisclosureButtonInTopLevelContainer, string aCssClass,
            Action aFavouritesToggled, Action<IMediaDatum> aShowDetailsView, Action aActionDisclosureShown, Action aActionCompleted)
            : base(aAppTab, aParentScroller, aMediaEndpoint, aWatchableCurrentRoom, aPlaylists, aFavouritesManager, aIncludeDisclosureButtonInTopLevelContainer, aCssClass, aFavouritesToggled, aShowDetailsView, aActionDisclosureShown, aActionCompleted)
        {}

        /// <summary>
        /// Adds the datum to the folder's id on the endpoint and closes the folder dialog with a
        /// message such as Added to Music. Unlike the program variant, it does not re-evaluate the
        /// button states.
        /// </summary>
        private void AddTo(IFolder aFolder, ITuneInEndpoint aTuneInEndpoint, IMediaDatum aDatum)
        {
            aTuneInEndpoint.AddTo(aFolder.Id, aDatum);
            CloseFolderDialog(string.Format("Added to {0}", aFolder.Name));
        }

        /// <summary>
        /// Disposes and clears the dialog only if one is open, so repeated calls do nothing.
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

            // The previous favourite button is removed before a new one is built, so repeated
            // calls don't pile up favourite buttons in the container.
            if (this.iTopLevelButtonsContainer.Contains(iFavouriteButton))
            {
                Helper.FindAndRemoveChild(iTopLevelButtonsContainer, iFavouriteButton);
            }

            // The new button reads the favourite state afresh from the favourites manager for the
            // current single datum; when the result is null, no favourite button is added.
            iFavouriteButton = CreateFavouriteButton();
            if (iFavouriteButton != null)
            {
                this.iTopLevelButtonsContainer.Add(iFavouriteButton);
            }

            // The disclosure button is taken out of whichever container the flag put it in, then
            // recreated and re-added there, so it stays after the new favourite button in the
            // top-level container.
            if (iIncludeDisclosureButtonInTopLevelContainer)
            {
                Helper.FindAndRemoveChild(iTopLevelButtonsContainer, iDisclosureButton);
            }
            else
            {
                Helper.FindAndRemoveChild(iContainer, iDisclosureButton);
            }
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
        /// The top-level layout is Play, then the favourite button when one can be built, then the
        /// disclosure button when the flag puts it there.
        /// </summary>
        protected override void CreateControls()
        {
            iDisclosureButtons = new List<Func<TrackSingleButtonWidget>>();

            iTopLevelButtonsContainer = iAppTab.TabHandler.Handler.CreateContainer().WithClass("widget-track-actions-topcontainer");
            this.iContainer.Add(iTopLevelButtonsContainer);

            // top level play now
            iTopLevelPlayButton = CreatePlayNowButton();
            iTopLevelButtonsContainer.Add(iTopLevelPlayButton);

            // top level play later
            iTopLevelPlayLaterButton = CreateFavouriteButton();
            // Here the field named for play later holds the favourite button, and it is null when
            // CanFavourite is false.
            if (iTopLevelPlayLaterButton != null)
            {
                iTopLevelButtonsContainer.Add(iTopLevelPlayLaterButton);
            }

            // play
            iDisclosureButtons.Add(() =>
            {
                var b = CreatePlayNowButton();
                iPlayButton = b;
                return b;
            });

            // favourite
            iDisclosureButtons.Add(() =>
            {
                // The menu's favourite entry is built fresh each time it is requested and is not
                // stored in a field.
                var b = CreateFavouriteButton();
                return b;
            });

            // details
            iDisclosureButtons.Add(() => { return CreateDetailsButton(); });

            // At this point iDisclosureButtons holds three factories: play, favourite and details.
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
        /// Returns null unless CanFavourite holds; otherwise Single needs exactly one datum and the
        /// endpoint must cast to ITuneInEndpoint. All callbacks capture isStarred and flip it on
        /// success, so the next click on the same button takes the other branch.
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
                    // Not starred: the menu is closed and a folder picker opens. Picking a folder
                    // asks for credentials, and only their success adds the datum and marks the
                    // button starred.
                    if (!isStarred)
                    {
                        favouritesButton.ShowSpinner();

                        iCurrentTrackSingleButtonWidget = iDisclosureButton;

                        DisposeDisclosureDialog();

                        this.iAddToFolderDialog = new AddToFolderDialog(iAppTab,
                                                                        aFolder =>
                                                                        {
                                                                            favouritesButton.ShowSpinner();

                                                                            // show login panel
                                                                            iLoginPanelWidget = new CredentialsDialog(iAppTab, iTuneInEndpoint, () =>
                                                                            {
                                                                                CloseLoginDialog();

                                                                                // add
                                                                                iTuneInEndpoint.AddTo(aFolder.Id, aDatum);

                                                                                // update icon
                                                                                isStarred = !isStarred;
                                                                                // isStarred has just flipped from false to true, so
                                                                                // icon-Starred is set, icon-Star is cleared and the
                                                                                // label reads Unfavourite.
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

                                                                                CloseFolderDialog(string.Format("Added to '{0}'", aFolder.Name));

                                                                                // Rebuilds the favourite and disclosure buttons from
                                                                                // the current datums after the folder dialog closes;
                                                                                // this removes the button that was just updated from
                                                                                // the container.
                                                                                SetMediaDatums(this.iMediaDatums, false);
                                                                            }, 
                                                                            () => { return iTuneInEndpoint.Username; },
                                                                            () => {
                                                                                favouritesButton.HideSpinner();
                                                                                DisposeAddToDialog();
                                                                            });
                                                                        },
                                                                        () =>
                                                                        {
                                                                            // Cancelling the folder picker completes the action
                                                                            // with no change to the favourite state.
                                                                            NotifyCompleted();
                                                                            DisposeAddToDialog();
                                                                        }, 
                                                                        iTuneInEndpoint);
                    }
                    else
                    {
                        // Already starred: after credentials succeed, the flipped state (false on
                        // the first toggle) goes to the favourites manager. Its callback closes
                        // the menu, updates the classes and label (Favourite when unstarred), then
                        // rebuilds the buttons through SetMediaDatums.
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

                                SetMediaDatums(this.iMediaDatums, false);
                            });
                        }, 
                        () => { return iTuneInEndpoint.Username; },
                        () => {
                            // Cancelling the credentials dialog hides the spinner and disposes the
                            // folder dialog.
                            favouritesButton.HideSpinner();
                            DisposeAddToDialog();
                        });
                    }

                    // Runs as soon as the click handler returns, after the dialogs have been
                    // constructed.
                    favouritesButton.HideSpinner();
                });
            }

            return favouritesButton;
        }
    }
}

/*
 * Shows one streaming service's music inside an app tab. A single controls container switches
 * between a "searching" message, a spinner, an enable dialog, a login panel, an error dialog and
 * the music view, depending on the room's credentials for that service. SetRoom watches the room's
 * music Enabled flag, and each true value asks the room for a credentials subscription. The
 * subscription's credentials watcher stores the latest value and signals a moderator, which calls
 * CredentialsChangedModerated; that method schedules on the tab's network handler, picks the
 * control to show and, once the credentials pass every check, creates a media endpoint.
 * LoginFailureCredentials wraps credentials to carry an endpoint failure message as their status.
 */
using System;
using System.Threading;
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.Runner.Framework;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;
using Peldevio.KazooLib.Services;

using CyreTro.TuneIn.MediaEndpoint;

namespace Peldevio.KazooLib.Views
{
	/// <summary>
	/// Owns the subscription, credentials watcher and endpoint for the current room and releases
	/// them on room change or Dispose; callbacks that may arrive late go through
	/// iDisposeHandler.WhenNotDisposed.
	/// </summary>
	public class StreamingServiceView : IControl, IDisposable
	{
		readonly AppTab					iAppTab;
		readonly MusicView				iMusicView;
		readonly DisposeHandler			iDisposeHandler;
		readonly IMediaEndpointFavouritesManager iFavouritesManager;
		
		readonly CredentialsPanelWidget	iLoginPanelWidget;
		readonly CredentialsPopoverButtonWidget iPopoverButtonWidget;
		
		/// <summary>
		/// Timeout given to the credentials moderator; the credentials watcher and a finished Login
		/// both signal it, and it then calls CredentialsChangedModerated.
		/// </summary>
		const uint						kModeratorTimeoutMilliseconds = 500;
		/// <summary>
		/// Outer element toggled by Show and Hide; iControlsContainer inside it holds the current
		/// state control plus the login panel and music view, which stay added and are only hidden.
		/// </summary>
		readonly IContainerControl		iContainer;
		readonly IContainerControl		iControlsContainer;
		readonly IModerator				iModeratorCredentials;
		readonly IPlaylistsController	iPlaylists;

		/// <summary>
		/// Null while no room has music enabled; every button handler checks it before acting.
		/// </summary>
		ICredentialsSubscription		iSubscription;

		IDisposable						iWatcherCredentials;

		IDisposable						iWatcherEnabled;
		/// <summary>
		/// Reference token for the latest SetRoom; CreateSubscription compares against it to drop
		/// replies for an earlier room.
		/// </summary>
		object							iEnabledRequest;

		/// <summary>
		/// iNoDataWidget, iEnableDialog, iErrorDialog and iSpinner are each non-null only while
		/// shown; HideControls removes and nulls them all.
		/// </summary>
		NoDataWidget					iNoDataWidget;			
		
		IContainerControl				iEnableDialog;
		IContainerControl				iErrorDialog;

		SpinnerWidget					iSpinner;
			
		/// <summary>
		/// Latest credentials from the watcher; DisposeSubscription sets it to null so a moderated
		/// call arriving afterwards returns early.
		/// </summary>
		ICredentials					iCredentials;
		IProxyMediaEndpoint				iEndpoint;
		/// <summary>
		/// Its token goes to the service's CreateEndpoint; DisposeEndpoint cancels it before the
		/// next endpoint is requested.
		/// </summary>
		CancellationTokenSource			iCancellationTokenSource;

		IStreamingService				iStreamingService;
		IRegistrationController			iRegistrationController;

		public StreamingServiceView(AppTab aAppTab, IWatchableJsonSettings<IMusicViewSettings> aWatchableMusicSettings, IPlatformRunnerOptions aPlatformRunnerOptions, IPlaylistsController aPlaylists, IStreamingService aStreamingService, IRegistrationController aRegistrationController, IMediaEndpointFavouritesManager aFavouritesManager)
		{
			iAppTab						= aAppTab;
			iStreamingService			= aStreamingService;
			iRegistrationController		= aRegistrationController;
			iFavouritesManager			= aFavouritesManager;
			iPlaylists                  = aPlaylists;
			iModeratorCredentials		= new ModeratorWaitUntilQuiet(kModeratorTimeoutMilliseconds, () => CredentialsChangedModerated());
			iDisposeHandler				= new DisposeHandler();

			// The container starts hidden and carries the service's own CSS class next to the
			// shared layout classes.
			iContainer					= aAppTab.TabHandler.Handler.CreateContainer().WithClass("full-width full-height common-background streaming-service-container");
			iContainer                  = iContainer.WithClass(iStreamingService.TopLevelCssClass);
			iContainer.Visible          = false;
			
			iControlsContainer			= aAppTab.TabHandler.Handler.CreateContainer().WithClass("full-width full-height absolute");
			iContainer.Add(iControlsContainer);
			
			// Submit callback of the login panel: shows the panel's spinner and passes the typed
			// username and password to the subscription; with no subscription it does nothing.
			iLoginPanelWidget			= new CredentialsPanelWidget(aAppTab, iStreamingService.ServiceName, () =>
			{
				if (iSubscription != null)
				{
					iLoginPanelWidget.ShowSpinner();
					SetSubscriptionCredentials(iLoginPanelWidget.Username, iLoginPanelWidget.Password);
				}
			}, aStreamingService.GetUsername, aStreamingService.SetUsername);

			// The registration controller is optional; when present it can set the panel's banner
			// image and, if it has a banner action, run that action against the outer container.
			if (iRegistrationController != null)
			{
				iRegistrationController.BannerImageHandler = s =>
				{
					iLoginPanelWidget.BannerImage = s;
				};

				if (iRegistrationController.BannerAction != null)
				{
					iLoginPanelWidget.BannerAction = () =>
					{
						iRegistrationController.BannerAction(iContainer);
					};
				}
			}
			
			iControlsContainer.Add(iLoginPanelWidget);

			// Logout callback of the popover button. Clearing the stored password matters:
			// otherwise CredentialsChangedModerated would find a username and password in the
			// panel and resubmit them at once.
			iPopoverButtonWidget		= new CredentialsPopoverButtonWidget(aAppTab, iContainer, iStreamingService.ServiceName, () =>
			{
				if (iSubscription != null)
				{
					ShowSpinner();
					iLoginPanelWidget.Password = string.Empty;
					iSubscription.Clear();
				}
			});

			// The last argument is true only for the TuneIn service id.
			iMusicView					= new MusicView(aAppTab, aWatchableMusicSettings, aPlatformRunnerOptions, iStreamingService.TopLevelCssClass, string.Format("Find Music on {0}", iStreamingService.ServiceName), iPlaylists, aFavouritesManager, iStreamingService.ServiceId == TuneInService.kServiceId);
			
            iControlsContainer.Add(iMusicView);

			iMusicView.SetCredentialsWidget(iPopoverButtonWidget);

			// Initial state until SetRoom supplies a room with music enabled.
			ShowUnavailable("Searching for room...");
		}

		void SetSubscriptionCredentials(string aUsername, string aPassword)
		{
			// Both callers check iSubscription first: the login panel callback and the resubmit
			// path in CredentialsChangedModerated.
			Do.Assert(iSubscription != null);
			iSubscription.Set(aUsername, aPassword);
		}

		public void Show()
		{
			iContainer.Visible = true;
			
			// The music view is refreshed only when it is the control currently shown.
			if (iMusicView.Container.Visible)
				iMusicView.Refresh();
		}

		public void Hide()
		{
			iContainer.Visible = false;
		}

		/// <summary>
		/// Tears down the previous room's Enabled watcher and subscription before anything else, so
		/// their callbacks can no longer reach this view; a null or Empty room leaves the searching
		/// message.
		/// </summary>
		public void SetRoom(IRoomController aRoom)
		{
			if (iWatcherEnabled != null)
			{
				iWatcherEnabled.Dispose();
				iWatcherEnabled = null;
			}
			
			DisposeSubscription();

			HideControls();
			
			if (aRoom == null || aRoom == RoomController.Empty)
			{
				ShowUnavailable("Searching for room...");
			}
			else
			{
				// The watcher fires on every change of Enabled. Each true value starts a new
				// subscription request, tagged with this SetRoom call (the watcher fires before it is
				// assigned) so that stale replies can be recognised.
				var request = iEnabledRequest = new object();
				iWatcherEnabled = aRoom.Music.Enabled.CreateWatcher(aEnabled =>
                {
                	if (aEnabled)
                	{
                        CreateSubscription(aRoom, request);
               		}
					else
					{	
						ShowUnavailable("Searching for room...");
						DisposeSubscription();
					}
				});
			} 
			
			// The music view is told about every room change, including null.
			iMusicView.SetRoom(aRoom);
		}
		
		/// <summary>
		/// Built fresh on each call. The Enable button only asks the subscription to enable the
		/// service; the result comes back through the credentials watcher.
		/// </summary>
		void ShowEnableDialog()
		{
			HideControls();
			
			iEnableDialog						= iAppTab.TabHandler.Handler.CreateContainer().WithClass("full-height streaming-enable-dialog");

			ILabelControl header				= iAppTab.TabHandler.Handler.CreateLabel(string.Format("{0} is not enabled", iStreamingService.ServiceName)).WithClass("dialog-header common-text");
			iEnableDialog.Add(header);	

			JButton enableButton		= iAppTab.TabHandler.HandlerOhJ.CreateButton("Enable").WithClass("button-submit common-border-link text-center common-text");
			enableButton.Vclick			+= (s, e) =>
			{
				if (iSubscription != null)
					iSubscription.SetEnabled(true);
			};

			iEnableDialog.Add(enableButton);	
			
			iControlsContainer.Add(iEnableDialog);
		}
		
		void HideEnableDialog()
		{
			if (iEnableDialog != null)
			{
				iControlsContainer.FindAndRemoveChild(iEnableDialog);
				iEnableDialog = null;
			}
		}

		/// <summary>
		/// The message may hold &lt;br&gt; markup, as CredentialsChangedModerated passes it.
		/// </summary>
		void ShowUnavailable(String aMessage)
		{
			HideControls();

			iNoDataWidget = new NoDataWidget(iAppTab.TabHandler, aMessage);

			iControlsContainer.Add(iNoDataWidget);
		}

		void HideUnavailable()
		{
			if (iNoDataWidget != null)
			{
				iControlsContainer.FindAndRemoveChild(iNoDataWidget);
				iNoDataWidget = null;
			}
		}
		
		void ShowSpinner()
		{
			HideControls();

			iSpinner = new SpinnerWidget(iAppTab.TabHandler, "spinner-lg", true);

			iControlsContainer.Add(iSpinner);
		}

		void HideSpinner()
		{
			if (iSpinner != null)
			{
				iControlsContainer.FindAndRemoveChild(iSpinner);
				iSpinner = null;
			}
		}

		/// <summary>
		/// Every Show method calls this first, so at most one state control is visible at a time;
		/// the music view and login panel are hidden, not removed.
		/// </summary>
		void HideControls()
		{
			HideSpinner();
			HideUnavailable();
			HideEnableDialog();
			HideErrorDialog();

			iMusicView.Hide();
			iLoginPanelWidget.Hide();
		}
		
		/// <summary>
		/// If the panel is already visible, it is shown with its current username so typed text is
		/// kept; otherwise the other controls are cleared and the panel is filled from the
		/// credentials.
		/// </summary>
		void ShowLoginDialog(ICredentials aCredentials)
		{
			if (!iLoginPanelWidget.Visible)
			{
				HideControls();
				iLoginPanelWidget.Show(aCredentials.Username);
			}
			else
			{
                iLoginPanelWidget.Show(iLoginPanelWidget.Username);
			}
		}

		/// <summary>
		/// The detail text comes from the service's FormatStatusMessage on the credentials' Status.
		/// Retry runs Login again, and Logout clears the password and the subscription's
		/// credentials, like the popover button.
		/// </summary>
		void ShowErrorDialog(ICredentials aCredentials)
		{
			HideControls();

			iErrorDialog						    = iAppTab.TabHandler.Handler.CreateContainer().WithClass("full-height streaming-error-dialog common-border-error");

			ILabelControl header				    = iAppTab.TabHandler.Handler.CreateLabel(string.Format("{0} is temporarily unavailable", iStreamingService.ServiceName)).WithClass("dialog-header common-text");
			iErrorDialog.Add(header);	

            IContainerControl detailsContainer      = iAppTab.TabHandler.Handler.CreateContainer().WithClass("error-details-container");      
            string statusText   				    = iStreamingService.FormatStatusMessage(aCredentials.Status);
			ILabelControl details				    = iAppTab.TabHandler.Handler.CreateLabel(statusText).WithClass("error-details common-error");
			detailsContainer.Add(details);
			iErrorDialog.Add(detailsContainer);	
			
			var retryButton						    = iAppTab.TabHandler.HandlerOhJ.CreateButton("Retry").WithClass("button-submit common-border-link text-center common-link");
			retryButton.Vclick					    += (s, e) =>
			{
				if (iSubscription != null)
					Login();
			};

			iErrorDialog.Add(retryButton);	

			var logoutButton					    = iAppTab.TabHandler.HandlerOhJ.CreateButton("Logout").WithClass("button-submit common-border-link text-center common-link");
			logoutButton.Vclick					    += (s, e) =>
			{
				if (iSubscription != null)
				{
					iLoginPanelWidget.Password = string.Empty;
					iSubscription.Clear();
				}
			};
			iErrorDialog.Add(logoutButton);	

			iControlsContainer.Add(iErrorDialog);
		}

		/// <summary>
		/// Must run on the tab's network handler, which the assert checks. The moderator is
		/// signalled when the login task ends, faulted or not, so the credentials are checked again
		/// either way.
		/// </summary>
		void Login()
		{
			iAppTab.Network.Assert();

			ShowSpinner();

			iSubscription.Login().ContinueWith((t) =>
            {
				if (t.IsFaulted)
				{
					var e = t.Exception;
				}

              	iDisposeHandler.WhenNotDisposed(() =>
				{
                	iModeratorCredentials.Signal();
				});
			}); 
		}

		void HideErrorDialog()
		{
			if (iErrorDialog != null)
			{
				iControlsContainer.FindAndRemoveChild(iErrorDialog);
				iErrorDialog = null;
			}
		}

		/// <summary>
		/// Shows a spinner while the room creates the subscription for this service id.
		/// </summary>
		void CreateSubscription(IRoomController aRoom, object aRequest)
		{
			ShowSpinner();

			aRoom.Music.Create(iStreamingService.ServiceId, aSubscription =>
			{
				// A room change replaces iEnabledRequest, so a subscription that arrives for an
				// earlier room's watcher is disposed and dropped instead of being adopted.
				if (aRequest != iEnabledRequest)
				{
					aSubscription.Dispose();
					return;
				}

				// Adopted only when the request still matches the current SetRoom.
				iSubscription = aSubscription;

				// The credentials watcher is set up only if the view has not been disposed; each
				// value overwrites iCredentials before signalling.
				iDisposeHandler.WhenNotDisposed(() =>
				{
					iWatcherCredentials = new Watcher<ICredentials>(aSubscription.Credentials, aCredentials =>
					{
						iCredentials = aCredentials;
						iModeratorCredentials.Signal();
					});
				});
			});
		}

		/// <summary>
		/// Checks run in a fixed order and the first match wins: unavailable, not enabled, missing
		/// username or password, refused login, error status, incomplete login, then success.
		/// Example: Available and Enabled, Username "a", Password false, not TuneIn: if the panel
		/// holds both a username and a password they are resubmitted, otherwise the login panel is
		/// shown.
		/// </summary>
		void CredentialsChangedModerated()
		{
			iAppTab.Network.Schedule(() =>
			{
				iDisposeHandler.WhenNotDisposed(() =>
				{
					// Read once, so every check below sees the same credentials even if the
					// watcher replaces iCredentials meanwhile.
					var credentials = iCredentials;
					
					if (credentials == null)
						return;

					if (!credentials.Available || iSubscription == null)
					{
						if (iStreamingService.ServiceId == TuneInService.kServiceId)
							ShowUnavailable("TuneIn is not available.<br><br>Your DS needs to be running Davaar 33 or later");
						else
							ShowUnavailable(string.Format("{0} is not available<br><br>Your DS needs to be running Davaar 23 or later", iStreamingService.ServiceName));
						
						return;
					}

					if (!credentials.Enabled)
					{
						ShowEnableDialog();
						return;
					}

					// Password is a flag here; for TuneIn a username alone passes this check.
					if (string.IsNullOrEmpty(credentials.Username) || (!credentials.Password && iStreamingService.ServiceId != TuneInService.kServiceId))
					{
						if (!string.IsNullOrEmpty(iLoginPanelWidget.Username) && !string.IsNullOrEmpty(iLoginPanelWidget.Password) && iStreamingService.ServiceId != TuneInService.kServiceId)
						{
							ShowSpinner();
							SetSubscriptionCredentials(iLoginPanelWidget.Username, iLoginPanelWidget.Password);
						}
						else
						{
							ShowLoginDialog(credentials);
						}
						return;
					}

					// A password the service refused: the panel comes back and says so.
					if (iStreamingService.IsInvalidLogin(credentials))
					{
						ShowLoginDialog(credentials);
						iLoginPanelWidget.IsValid = false;
						iLoginPanelWidget.ShowErrorLabel = true;
						return;
					}

					if (!string.IsNullOrEmpty(credentials.Status))
					{
						UserLog.Instance.Write(string.Format("{0} - credentials error status {1}", iStreamingService.ServiceId, iCredentials.Status));
						ShowErrorDialog(credentials);
						return;
					}

					// An incomplete login keeps the spinner up until later credentials signal
					// again; for TuneIn, empty Data instead shows the unavailable message.
					if (iStreamingService.IsIncompleteLogin(credentials))
					{
						if (iStreamingService.ServiceId == TuneInService.kServiceId &&
							string.IsNullOrEmpty(credentials.Data))
						{
							ShowUnavailable("TuneIn is not available.<br><br>Your DS needs to be running Davaar 33 or later");
						}
						else
						{
							ShowSpinner();
						}

						return;
					}

					// Reached only when every check above passes: the endpoint is requested, the
					// controls are cleared and the music view is shown with the username on the
					// popover button.
					CreateEndpoint(iSubscription, credentials);
					
					HideControls();
					iPopoverButtonWidget.Username = iCredentials.Username;
					iMusicView.Show();
				});
			});
		}

		/// <summary>
		/// Each step checks for null, so calling it when no endpoint exists only detaches the music
		/// view's server.
		/// </summary>
		void DisposeEndpoint()
		{
			if (iCancellationTokenSource != null)
			{
				iCancellationTokenSource.Cancel();
				iCancellationTokenSource = null;
			}

			iMusicView.SetServer(null);

			if (iEndpoint != null)
			{
				if(iFavouritesManager.IsRegistered(iEndpoint))
					iFavouritesManager.UnRegister(iEndpoint);

				iEndpoint.Dispose();
				iEndpoint = null;
			}
		}

		void CreateEndpoint(ICredentialsSubscription aSubscription, ICredentials aCredentials)
		{
			// The previous endpoint is released and its request cancelled first, so only the
			// newest request holds a live token.
			DisposeEndpoint();

			iCancellationTokenSource = new CancellationTokenSource();

			iStreamingService.CreateEndpoint(iSubscription, iCancellationTokenSource.Token, aEndpoint =>
			{
				// For TuneIn the username comes from the credentials. A password typed in the
				// panel is checked with Verify: if it passes, it is set on the endpoint and login
				// runs; if not, the subscription's credentials are cleared (waited on) and the
				// panel shows its error, and the music view gets no server.
				if (iStreamingService.ServiceId == TuneInService.kServiceId)
				{
					iEndpoint = aEndpoint;
					var tuneInEndpoint = (ITuneInEndpoint)iEndpoint;

					if (!string.IsNullOrEmpty(aCredentials.Username))
					{
						tuneInEndpoint.Username = aCredentials.Username;

						if (iLoginPanelWidget.Password != string.Empty)
						{
							if (tuneInEndpoint.Verify(iLoginPanelWidget.Password))
							{
								tuneInEndpoint.Password = iLoginPanelWidget.Password;
								iSubscription.Login();
							}
							else
							{
								iSubscription.Clear().Wait();
								ShowLoginDialog(aCredentials);
								iLoginPanelWidget.IsValid = false;
								iLoginPanelWidget.ShowErrorLabel = true;

								return;
							}
						}
					}
					else
					{
						tuneInEndpoint.Username = string.Empty;
					}

					iMusicView.SetServer(iEndpoint);
					iFavouritesManager.Register(iEndpoint);
					iLoginPanelWidget.ShowErrorLabel = false;
					return;
				}

				iEndpoint = aEndpoint;
				iMusicView.SetServer(iEndpoint);
				iFavouritesManager.Register(iEndpoint);
				iLoginPanelWidget.ShowErrorLabel = false;

			}, aMessage =>
			{
				DisposeEndpoint();
				var loginFailure = new LoginFailureCredentials(aCredentials, aMessage);
				ShowErrorDialog(loginFailure);
			});
		}

		/// <summary>
		/// The credentials watcher goes first, so no new credentials arrive while the subscription
		/// is being disposed; the endpoint is released the same way as in DisposeEndpoint, without
		/// cancelling the token.
		/// </summary>
		void DisposeSubscription()
		{
			if (iWatcherCredentials != null)
			{
				iWatcherCredentials.Dispose();
				iWatcherCredentials = null;
			}

			iCredentials = null;

			if (iSubscription != null)
			{
				iSubscription.Dispose();
				iSubscription = null; 
			}

			iMusicView.SetServer(null);

			if (iEndpoint != null)
			{
				if(iFavouritesManager.IsRegistered(iEndpoint))
					iFavouritesManager.UnRegister(iEndpoint);

				iEndpoint.Dispose();
				iEndpoint = null;
			}
		}

		/// <summary>
		/// The outer container's id.
		/// </summary>
		public string Id
		{
			get { return iContainer.Id; }
		}

		#region IDisposable implementation

		/// <summary>
		/// Watchers, moderator, endpoint and subscription are released before the dispose handler,
		/// and only then are the controls removed; callbacks routed through WhenNotDisposed run
		/// only while the handler has not been disposed.
		/// </summary>
		public virtual void Dispose ()
		{
			if (iWatcherEnabled != null)
			{
				iWatcherEnabled.Dispose();
				iWatcherEnabled = null;
			}

			iModeratorCredentials.Dispose();
			DisposeEndpoint();
			DisposeSubscription();
			iDisposeHandler.Dispose();
			HideControls();

			iControlsContainer.FindAndRemoveChild(iMusicView);
			iControlsContainer.FindAndRemoveChild(iLoginPanelWidget);
		}

		#endregion
	}

	/// <summary>
	/// Passes every member through to the wrapped credentials except Status, which returns the
	/// given message so ShowErrorDialog can display an endpoint failure.
	/// </summary>
	public class LoginFailureCredentials : ICredentials
	{
		readonly ICredentials	iCredentials;
		readonly string			iStatus;

		public LoginFailureCredentials(ICredentials aCredentials, string aStatus)
		{
			iCredentials = aCredentials;
			iStatus = aStatus;
		}

		public bool Available
		{
			get	{ return iCredentials.Available; }
		}

		public string Data
		{
			get { return iCredentials.Data; }
		}

		public bool Enabled
		{
			get	{ return iCredentials.Enabled; }
		}

		public bool Password 
		{
			get { return iCredentials.Password; }
		}

		public string Status 
		{
			get { return iStatus; }
		}

		public string Username
		{
			get	{ return iCredentials.Username; }
		}


	}
}

/*
 * Shows a registration dialog that starts with a spinner and a status message, then replaces them
 * with an embedded frame once the registration object publishes an action URL. A binding on the
 * registration's action triggers the first load. The Retry button calls Refresh and re-renders
 * from its result. A "Finished" message from the frame marks the flow as complete, and when the
 * dialog closes that flag decides whether RemindMeLater is tried before refreshing.
 */
using System;
using CyreTro.Os.App;
using CyreTro.Org;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views
{
    public class RegistrationView : IControl
    {
        CommonDialogWidget iContainer;
        AppTab iAppTab;
        IRegistration iRegistration;			
        Binding<Job> iActionBinding;
        string iUrl;
        SpinnerWidget iLoader;
        ILabelControl iMessage;
        IButtonControl iRetryBtn;		
        IContainerControl iRetryBtnContainer;

        /// <summary>
        /// Set only by the frame's message handler and read when the dialog closes.
        /// </summary>
        bool iHitFinishedRegistrationPage;
		
		public RegistrationView(AppTab aAppTab, IRegistration aRegistration)
		{			
			iAppTab = aAppTab;
			iRegistration = aRegistration;		
            // Empty title and icon, zero-pixel header and footer heights, and a close button.
            iContainer = new CommonDialogWidget(aAppTab.TabHandler, new JDialogOptions() { AutoCloseOtherDialogs = true, DelayBackdropClose = 2000 }, string.Empty, "", "0px", "0px", true);
            iContainer.Dialog.AddClass("view-registration");
            var dialog = iContainer.Dialog;
			iContainer.Body.AddClass("text-center");
		
			dialog.OpenDialog();

            iHitFinishedRegistrationPage = false;
			
            dialog.Close += (ds, de) => 
            { 
                // when a registration view is closed, the remind me later action is emitted
                // only if the registration page is not rendered i.e. not hitting the Finished
				// page of the registration process
                if (!iHitFinishedRegistrationPage)
                {                                   
                    // If the flow was not finished and RemindMeLater returns false, no refresh
                    // happens. A finished flow always refreshes. Both refreshes ignore their
                    // result.
                    if (iRegistration.RemindMeLater())
                    {
                        iRegistration.Refresh(false, (result) =>{});
                    }
                }
                else
                {				
                    iRegistration.Refresh(false, (result) => {});
                }
				
            };
			
            Show();
        }
		
		public JDialog Dialog
		{
			get{ return iContainer.Dialog;}	
		}
		
        void LoadExternalUrl(string aUrl)
        {
            // Each call adds a new frame to the body, and the frame reports back through its
            // Message event.
            var frame = iAppTab.TabHandler.HandlerOhJ.CreateFrame().WithClass("notification-body");
            frame.Url = aUrl;

            frame.Message += (s, e) =>
            {
                if (e.Message == "Finished")
                {
                    iHitFinishedRegistrationPage = true;
                }
            };

            iContainer.Body.Add(frame);
        }

        void Show()
        {
            iLoader = new SpinnerWidget(iAppTab.TabHandler, "spinner-lg", true);
            iMessage = iAppTab.TabHandler.Handler.CreateLabel(string.Empty)
                .WithClass("registration-message", "common-text");
            iRetryBtnContainer = iAppTab.TabHandler.Handler.CreateContainer()
                .WithClass("controls", "button-retry");
            iRetryBtn = iAppTab.TabHandler.Handler.CreateButton("Retry")
                .WithClass("ohjbutton", "common-fixed-element ", "common-link", "common-border");

            // hide retry button initially
            ((IBasicControl)iRetryBtn).AddClass("ohjinvisible");
            iRetryBtnContainer.Add(iRetryBtn);
			
            iContainer.Body.Add(iLoader);
            iContainer.Body.Add(iMessage);
            iContainer.Body.Add(iRetryBtnContainer);
			
            iActionBinding = new Binding<Job>(iRegistration.Action, action =>
            {
                // Only a non-null action with a new URL triggers a reload, so repeated
                // notifications with the same URL do not add more frames.
                if (action != null && action.Url != null && (iUrl != action.Url))
                {				
                    iUrl = action.Url;
                    Populate(true);					
                }
            });		
			
			// add event handler for retry btn
			iRetryBtn.Click += (s, e) =>
			{
				((IBasicControl)iLoader.Container).RemoveClass("ohjinvisible");
				((IBasicControl)iMessage).RemoveClass("common-error");
				iMessage.Text = "Registering...";
			    ((IBasicControl)iRetryBtn).AddClass("ohjinvisible");
				// Refresh's result decides what the view shows. True loads a frame at the last
				// known URL. False shows the failure state again, with the Retry button.
				Register();
			};
        }

		void Register()
		{		
			iRegistration.Refresh(false, result => Populate(result));	
		}
		
        /// <summary>
        /// Visibility is toggled two ways here: through Visible on success and through the
        /// ohjinvisible class on failure.
        /// </summary>
        void Populate(bool aResult)
        {
            if (aResult)
            {
                // hide loader, message and retry button
                // render iframe
                iLoader.Visible = false;
                iMessage.Visible = false;
                iRetryBtnContainer.Visible =false;

                LoadExternalUrl(iUrl);				
            }
            else
            {
                // show retry button
                // hide loader
				// show error message
				((IBasicControl)iLoader.Container).AddClass("ohjinvisible");
				((IBasicControl)iMessage).AddClass("common-error");
				((IBasicControl)iRetryBtn).RemoveClass("ohjinvisible");
                iMessage.Text = "Registration Failed";
            }
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        /// <summary>
        /// The dialog widget is disposed last; its Dispose first closes the dialog if it is still
        /// open.
        /// </summary>
        public void Dispose()
        {			
            if (iLoader != null)
            {
                iLoader.Dispose();
                iLoader = null;
            }
			
			if(iActionBinding != null)
            {
                iActionBinding.Dispose();
                iActionBinding = null;
            }
			
			iContainer.Dispose();
        }
    }
}

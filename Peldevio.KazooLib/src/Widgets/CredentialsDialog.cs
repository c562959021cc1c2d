/*
 * Asks the user for the TuneIn account password of a given username and runs the login action once
 * the endpoint accepts it. The constructor always builds the controls. If the endpoint is already
 * authenticated, it runs the login action at once and returns before opening the dialog; otherwise
 * it opens the dialog. The Login button and Enter both verify the password through the endpoint.
 * On success they store the password and run the login action; on failure they show an error. The
 * disposed flag keeps the closed callback and input handlers from acting after Dispose.
 */
using System;
using Peldevio.KazooLib.Lib;
using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.TuneIn.MediaEndpoint;

namespace Peldevio.KazooLib.Widgets
{
    public class CredentialsDialog : IDisposable
    {
        readonly AppTab iAppTab;
        readonly TabHandlers iHandlers;
        readonly Action iLoginAction;
        /// <summary>
        /// Supplies the username for the body text and for the password box placeholder, and is
        /// called once for each.
        /// </summary>
        readonly Func<String> iDefaultUsernameAction;
        readonly Action iClosed;
        JTextbox iPasswordTextBox;
        /// <summary>
        /// Created once and reused, so HideSpinner can find and remove the same instance that
        /// ShowSpinner added.
        /// </summary>
        readonly SpinnerWidget iSpinner;
        readonly ITuneInEndpoint iEndpoint;
        CommonDialogWidget iDialog;
        IContainerControl iContainer;
        Boolean iDisposed;

        public CredentialsDialog(AppTab aAppTab, ITuneInEndpoint aTuneInEndpoint, Action aLoginAction, Func<String> aDefaultUsernameAction, Action aClosed)
        {
            iAppTab = aAppTab;
            iHandlers = iAppTab.TabHandler;
            iLoginAction = aLoginAction;
            iDefaultUsernameAction = aDefaultUsernameAction;
            iClosed = aClosed;
            iEndpoint = aTuneInEndpoint;
            iSpinner = new SpinnerWidget(iHandlers, "spinner-lg", true);
            // Holds the form. It is hidden while the spinner shows and made visible again by
            // HideSpinner.
            iContainer = iHandlers.HandlerOhJ.CreateContainer();
            CreateControls();

            // When already signed in, the login action runs immediately and the return skips
            // OpenDialog, so the form is never shown to the user.
            if (aTuneInEndpoint.IsAuthenticated)
            {
                aLoginAction();
                CloseDialog();
                return;
            }
            iDialog.Dialog.OpenDialog();

        }

        public void ShowSpinner()
        {
            iContainer.Visible = false;
            iDialog.Body.Add(iSpinner);
        }
        
        /// <summary>
        /// The spinner is removed only while not disposed, but the form is made visible again in
        /// either case.
        /// </summary>
        public void HideSpinner()
        {
            if (!iDisposed)
            {
                iDialog.Body.FindAndRemoveChild(iSpinner);
            }
            iContainer.Visible = true;
        }

        public void CloseDialog()
        {
            Do.Assert(!iDisposed);
            iDialog.Dialog.CloseDialog();
        }

        void CreateControls()
        {
            iDialog = new CommonDialogWidget(iHandlers, new JDialogOptions { Modal = true }, "Login", "icon-User", "35px", "0px", true);
            iDialog.Closed += (s, e) =>
                {
                    if (!iDisposed)
                    {
                        iClosed();
                    }
                };
            iDialog.Dialog.AddClass("widget-auth-dialog");
            iContainer.Add(CreateNewTextbox());
            iDialog.Body.Add(iContainer.WithClass(".widget-auth-dialog-container"));
        }



        IContainerControl CreateNewTextbox()
        {
            JContainer container = iHandlers.HandlerOhJ.CreateContainer().WithClass("text-container");
            JContainer topContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass("text-container");
            JContainer bottomContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass("text-container border-top");
            // Hidden until a verification fails, and hidden again at the start of each attempt.
            JLabel ErrorLabel = iHandlers.HandlerOhJ.CreateLabel("Wrong Password").WithClass("common-error");
            ErrorLabel.Visible = false;
            JLabel line1 =
                iHandlers.HandlerOhJ.CreateLabel(
                    "Please enter your TuneIn account password to complete this action.").WithClass("common-text");
            topContainer.Add(line1);
            JLabel line2 = iHandlers.HandlerOhJ.CreateLabel(String.Format("Username: {0}", iDefaultUsernameAction())).WithClass("common-text");
            bottomContainer.Add(line2);
            bottomContainer.Add(ErrorLabel.WithClass("pull-right"));
            container.Add(topContainer);
            container.Add(bottomContainer);

            IContainerControl submitContainer = iHandlers.Handler.CreateContainer().WithClass("text-container");
            JButton loginButton = iHandlers.HandlerOhJ.CreateButton("Login").WithClass("pull-right common-link common-border-link");
            submitContainer.Add(loginButton);
            loginButton.Disabled = true;
            
            // Password mode masks the typed text. The placeholder reads as the username followed
            // by "'s password".
            iPasswordTextBox = iHandlers.HandlerOhJ.CreateTextbox(new JTextboxOptions { CreatePassword = true, Confirm = false, Placeholder = iDefaultUsernameAction() + "'s password" });

            IContainerControl holder = iHandlers.Handler.CreateContainer().WithClass("text-container-inner");
            IContainerControl clearContainer = iHandlers.Handler.CreateContainer().WithClass("login-textbox-clear common-link");
            clearContainer.Disabled = true;

            // The button is disabled during the check so it cannot be pressed again meanwhile. On
            // success, the dialog is closed before the password is stored on the endpoint and the
            // login action runs. On failure, the box gets an error border, the label shows and the
            // button is re-enabled for another try.
            loginButton.Vclick += (s, e) =>
                {
                    if (iDisposed)
                        return;
                    loginButton.Disabled = true;
                    ErrorLabel.Visible = false;
                    if (iEndpoint.Verify(iPasswordTextBox.Text))
                    {
                        CloseDialog();
                        iEndpoint.Password = iPasswordTextBox.Text;
                        iLoginAction();
                    }
                    else
                    {
                        iPasswordTextBox.AddClass("common-border-error");
                        ErrorLabel.Visible = true;
                        loginButton.Disabled = false;
                    }
                };
            // Runs after text changes, throttled. The clear control and Login are enabled only for
            // non-empty text, and Login stays disabled after disposal.
            iPasswordTextBox.ThrottledChange += (s, e) =>
                {
                    clearContainer.Disabled = iPasswordTextBox.Text == String.Empty;
                    loginButton.Disabled = iPasswordTextBox.Text == String.Empty || iDisposed;
                };
            // Performs the same verification and success or failure handling as the Login button.
            // It runs only for non-empty text while the dialog is not disposed.
            iPasswordTextBox.Enter += (s, e) =>
                {
                    if (iPasswordTextBox.Text != String.Empty && !iDisposed)
                    {
                        if (iDisposed)
                            return;
                        loginButton.Disabled = true;
                        ErrorLabel.Visible = false;
                        if (iEndpoint.Verify(iPasswordTextBox.Text))
                        {
                            CloseDialog();
                            iEndpoint.Password = iPasswordTextBox.Text;
                            iLoginAction();
                        }
                        else
                        {
                            iPasswordTextBox.AddClass("common-border-error");
                            ErrorLabel.Visible = true;
                            loginButton.Disabled = false;
                        }
                    }
                };
            // Clearing empties the box, disables both controls and removes the error border. The
            // error label keeps its state until the next attempt.
            clearContainer.Click += (s, e) =>
                {
                    iPasswordTextBox.Text = "";
                    clearContainer.Disabled = iPasswordTextBox.Text == String.Empty;
                    loginButton.Disabled = iPasswordTextBox.Text == String.Empty || iDisposed;
                    iPasswordTextBox.RemoveClass("common-border-error");
                };

            ILabelControl closeButton = iHandlers.Handler.CreateLabel(string.Empty).WithClass("header-widget-icon icon-Close");
            clearContainer.Add(closeButton);
            holder.Add(clearContainer);
            holder.Add(iPasswordTextBox);
            submitContainer.Add(holder);

            IContainerControl result = iHandlers.Handler.CreateContainer().WithClass("text-container");
            result.Add(container);
            result.Add(submitContainer);
            return result;
        }

        /// <summary>
        /// The flag is set before the dialog is disposed, so its close event does not call the
        /// closed callback.
        /// </summary>
        public void Dispose()
        {
            Do.Assert(!iDisposed);
            iDisposed = true;
            if(iDialog != null)
                iDialog.Dispose();
        }
    }
}

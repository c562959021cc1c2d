/*
 * Builds a login panel with email and password boxes, a clear icon for each, a "default login
 * details" checkbox, an error label, a login button that can be swapped for a spinner, and a
 * header banner image. The constructor wires every event. The login button, Enter in the password
 * box, and Enter in the email box when a password is present all go through OnLogin. OnLogin calls
 * the supplied login action only when both fields have text, then runs SaveDefaults. SaveDefaults
 * also runs when the checkbox changes, and it records the current username and password only while
 * the box is ticked. Show reloads the remembered details and recomputes the checkbox, validity and
 * clear icons, and IsValid adds or removes the error border on both boxes. The panel starts
 * hidden.
 */
using System;

using CyreTro.Os.App;
using CyreTro.Os.Platform;
using CyreTro.Org;
using CyreTro.Runner.Framework;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Widgets
{
    public class CredentialsPanelWidget : IControl
    {
        private readonly AppTab iAppTab;
        private readonly IContainerControl iContainer;
        private readonly JTextbox iUsernameTextbox;
        private readonly JTextbox iPasswordTextbox;
        private readonly JButton iLoginButton;
        private readonly ILabelControl iErrorLabel;
        private readonly JCheckBox iIsDefaultCredentialsCheckbox;
        private readonly IContainerControl iBannerPlaceholder;
        private readonly IObservableImageControl iBannerImage;
        private readonly IContainerControl iLoginButtonContainer;
        private readonly Action iLoginAction;
        private readonly IContainerControl iHeaderContainer;
        private readonly ILabelControl iUsernameClearLabel;
        private readonly ILabelControl iPasswordClearLabel;
        /// <summary>
        /// Reads the stored default username; it is called once, in the constructor.
        /// </summary>
        Func<String> iGetDefaultUsername;
        /// <summary>
        /// Persists a new default username; SaveDefaults calls it only when the username actually
        /// differs.
        /// </summary>
        Action<String> iSetDefaultUsername;
        private IContainerControl iSpinnerContainer = null;
        /// <summary>
        /// Backing flag for the IsValid setter. It starts false, so the assignment at the end of
        /// the constructor runs the setter body.
        /// </summary>
        private bool iIsValid;
        string iDefaultUsername;
        /// <summary>
        /// The remembered default password exists only in this field; it is never passed to the
        /// username callback.
        /// </summary>
        string iDefaultPassword;
        /// <summary>
        /// Stays null until BannerAction is assigned, so banner clicks do nothing before then.
        /// </summary>
        Action iBannerAction;

        public CredentialsPanelWidget(AppTab aAppTab, string aServiceName, Action aLoginAction, Func<String> aGetDefaultUsername, Action<String> aSetDefaultUsername)
        {
            this.iAppTab = aAppTab;
            this.iContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("full-height credentials-container");
            this.iLoginAction = aLoginAction;
            this.iGetDefaultUsername = aGetDefaultUsername;
            this.iSetDefaultUsername = aSetDefaultUsername;
            // A null stored username becomes empty, so the later comparisons against textbox text
            // behave consistently.
            this.iDefaultUsername = this.iGetDefaultUsername();
            if (this.iDefaultUsername == null)
            {
                this.iDefaultUsername = String.Empty;
            }
            this.iDefaultPassword = String.Empty;
            this.iHeaderContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("credentials-container-header");
            this.iContainer.Add(this.iHeaderContainer);

            ILabelControl lLabel = aAppTab.TabHandler.Handler.CreateLabel(String.Format("Got a {0} account?  Please Log in.", aServiceName)).WithClass("credentials-container-subheader common-text");
            this.iContainer.Add(lLabel);

            this.iBannerPlaceholder = aAppTab.TabHandler.Handler.CreateContainer().WithClass("credentials-banner-placeholder");
            this.iHeaderContainer.Add(this.iBannerPlaceholder);

            this.iBannerImage = aAppTab.TabHandler.Handler.CreateImage(String.Empty).WithClass("credentials-banner");
            // The image is created with an empty Uri. A failure with no Uri set is ignored, while
            // a failed real Uri is logged and the placeholder is shown in its place.
            this.iBannerImage.Error += (s, e) =>
                {
                    if (iBannerImage.Uri != String.Empty)
                    {
                        UserLog.Instance.Write("Banner image load failed: " + this.iBannerImage.Uri);
                        this.iBannerImage.Visible = false;
                        this.iBannerPlaceholder.Visible = true;
                    }
                };
            this.iBannerImage.Click += (s, e) =>
                {
                    if (iBannerAction != null)
                    {
                        iBannerAction();
                    }
                };
            this.iHeaderContainer.Add(this.iBannerImage);

            // The banner is hidden until the BannerImage setter gets a non-empty URI.
            this.iBannerImage.Visible = false;
            IContainerControl lFormContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("credentials-container-inner");
            this.iContainer.Add(lFormContainer);

            // email group
            JContainer lEmailGroup = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("control-group common-link");
            ILabelControl lEmailLabel = aAppTab.TabHandler.Handler.CreateLabel("Email").WithClass("control-header common-text");
            lEmailGroup.Add(lEmailLabel);
            this.iUsernameTextbox = aAppTab.TabHandler.HandlerOhJ.CreateTextbox(new JTextboxOptions() { Confirm = false, Placeholder = string.Empty, TabIndex = "1", InputCssClass = "common-background common-border common-text" });
            this.iUsernameTextbox.Text = this.iDefaultUsername;
            lEmailGroup.Add(this.iUsernameTextbox);
            lFormContainer.Add(lEmailGroup);

            // email textbox clear button
            JContainer lUsernameClearContainer = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("common-link credentials-textbox-clear");
            this.iUsernameClearLabel = aAppTab.TabHandler.Handler.CreateLabel(String.Empty).WithClass("icon-Close");
            lUsernameClearContainer.Add(this.iUsernameClearLabel);
            // The clear icon shows only when a default username was prefilled.
            this.iUsernameClearLabel.Visible = this.iUsernameTextbox.Text != string.Empty;
            // Clearing the email also unticks the default checkbox, because the box no longer
            // holds the remembered username.
            lUsernameClearContainer.Vclick += (s, e) =>
                {
                    if (this.iUsernameTextbox.Text != string.Empty)
                    {
                        this.iUsernameTextbox.Text = string.Empty;
                        this.iIsDefaultCredentialsCheckbox.Toggled = false;
                    }
                };
            lEmailGroup.Add(lUsernameClearContainer);


            // password group
            JContainer lPasswordGroup = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("control-group common-link");
            ILabelControl lPasswordLabel = aAppTab.TabHandler.Handler.CreateLabel("Password").WithClass("control-header common-text");
            lPasswordGroup.Add(lPasswordLabel);
            this.iPasswordTextbox = aAppTab.TabHandler.HandlerOhJ.CreateTextbox(new JTextboxOptions() { CreatePassword = true, Confirm = false, Placeholder = string.Empty, TabIndex = "2", InputCssClass = "common-background common-border common-text" });
            lPasswordGroup.Add(this.iPasswordTextbox);
            lFormContainer.Add(lPasswordGroup);

            // password textbox clear button
            JContainer lPasswordClearContainer = aAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass("common-link credentials-textbox-clear");
            this.iPasswordClearLabel = aAppTab.TabHandler.Handler.CreateLabel(String.Empty).WithClass("icon-Close");
            lPasswordClearContainer.Add(this.iPasswordClearLabel);
            // The password box always starts empty, so its clear icon starts hidden.
            this.iPasswordClearLabel.Visible = false;
            lPasswordClearContainer.Vclick += (s, e) =>
                {
                    if (this.iPasswordTextbox.Text != string.Empty)
                    {
                        this.iPasswordTextbox.Text = string.Empty;
                    }
                };
            lPasswordGroup.Add(lPasswordClearContainer);

            // default username / password
            IContainerControl lPasswordContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("control-group common-link");
            this.iIsDefaultCredentialsCheckbox = aAppTab.TabHandler.HandlerOhJ.CreateCheckBox(new JCheckBoxOptions() { Text = "Default login details", UnCheckedCssClass = "icon-Checkbox", CheckedCssClass = "icon-Checkbox-selected", TabIndex = "3" });
            // Ticked by default, so a first successful submit records the details through
            // SaveDefaults.
            this.iIsDefaultCredentialsCheckbox.Toggled = true;
            lPasswordContainer.Add(this.iIsDefaultCredentialsCheckbox);
            lFormContainer.Add(lPasswordContainer);

            // error label
            this.iErrorLabel = aAppTab.TabHandler.Handler.CreateLabel("Wrong Username or Password").WithClass("common-text common-error text-center control-group");
            this.iErrorLabel.Visible = false;
            lFormContainer.Add(this.iErrorLabel);

            // login button
            IContainerControl lButtonContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("control-group common-link");
            lFormContainer.Add(lButtonContainer);

            // login button container
            this.iLoginButtonContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("common-background button-submit common-border-link text-center common-text");
            lButtonContainer.Add(this.iLoginButtonContainer);
            this.iLoginButton = aAppTab.TabHandler.HandlerOhJ.CreateButton("Login", new JButtonOptions { TabIndex = "4" }).WithClass("");
            // Disabled until both boxes have text; the Change handlers below recompute this on
            // every edit.
            this.iLoginButton.Disabled = true;
            this.iLoginButtonContainer.Add(this.iLoginButton);

            // If the panel was marked invalid, filling both fields clears the error borders
            // through IsValid; otherwise only this box loses its border. Typing the remembered
            // username back in re-ticks the checkbox. For example, with default "a@b", clearing
            // the box unticks it and retyping "a@b" ticks it again.
            this.iUsernameTextbox.Change += (s, e) =>
                {
                    this.iLoginButton.Disabled = this.iUsernameTextbox.Text == String.Empty || this.iPasswordTextbox.Text == String.Empty;

                    if (!this.iIsValid)
                    {
                        if (this.iUsernameTextbox.Text != string.Empty && iPasswordTextbox.Text != string.Empty)
                        {
                            this.IsValid = true;
                        }
                        else
                        {
                            this.iUsernameTextbox.RemoveClass("common-border-error");
                        }
                    }

                    if (!this.iIsDefaultCredentialsCheckbox.Toggled
                        && !String.IsNullOrEmpty(this.iDefaultUsername)
                        && this.iUsernameTextbox.Text == this.iDefaultUsername)
                    {
                        this.iIsDefaultCredentialsCheckbox.Toggled = true;
                    }

                    this.iUsernameClearLabel.Visible = this.iUsernameTextbox.Text != string.Empty;
                };

            // Mirrors the email handler, except that the checkbox is not touched.
            this.iPasswordTextbox.Change += (s, e) =>
                {
                    this.iLoginButton.Disabled = this.iUsernameTextbox.Text == String.Empty || this.iPasswordTextbox.Text == String.Empty;

                    if (!this.iIsValid)
                    {
                        if (this.iUsernameTextbox.Text != string.Empty && iPasswordTextbox.Text != string.Empty)
                        {
                            this.IsValid = true;
                        }
                        else
                        {
                            this.iPasswordTextbox.RemoveClass("common-border-error");
                        }
                    }
                    this.iPasswordClearLabel.Visible = this.iPasswordTextbox.Text != string.Empty;
                };
            
            this.iLoginButton.Vclick += (s, e) =>
                {
                    this.OnLogin();
                };
            // Enter in the email box submits only if a password is already typed; otherwise it
            // moves focus to the password box.
            this.iUsernameTextbox.Enter += (s, e) =>
                {
                    if (!String.IsNullOrEmpty(this.iPasswordTextbox.Text))
                    {
                        this.OnLogin();
                    }
                    else
                    {
                        this.iPasswordTextbox.Focus();
                    }
                };
            this.iPasswordTextbox.Enter += (s, e) =>
                {
                    this.OnLogin();
                };
            // Ticking or unticking saves defaults, but SaveDefaults acts only while the box is
            // ticked, so unticking records nothing.
            this.iIsDefaultCredentialsCheckbox.Change += (s, e) =>
                {
                    this.SaveDefaults();
                };

            // Because iIsValid starts false, this changes state and strips any error border before
            // the panel is hidden.
            this.IsValid = true;
            this.Hide();
        }

        #region Public Properties

        #region BannerImage
        /// <summary>
        /// A null or empty value shows the placeholder. Any other value loads the image, and a
        /// later load failure falls back to the placeholder through the Error handler.
        /// </summary>
        public string BannerImage
        {
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    iBannerImage.Uri = string.Empty;
                    iBannerImage.Visible = false;
                    iBannerPlaceholder.Visible = true;
                }
                else
                {
                    iBannerImage.Uri = value;
                    iBannerImage.Visible = true;
                    iBannerPlaceholder.Visible = false;
                }
            }
        }
        #endregion

        #region BannerAction
        public Action BannerAction
        {
            set
            {
                this.iBannerAction = value;
            }
        }
        #endregion

        #endregion Public Properties

        #region Public Functions

        /// <summary>
        /// The fields are rewritten only when aUsername differs from the current text. An empty
        /// aUsername falls back to the default username, and the remembered password is filled in
        /// only when the username equals the default. For example, with default "x", Show("y")
        /// gives username "y", an empty password and an unticked checkbox.
        /// </summary>
        public void Show(string aUsername)
        {
            this.iContainer.Visible = true;

            if (aUsername != this.iUsernameTextbox.Text)
            {
                if (String.IsNullOrEmpty(aUsername))
                {
                    this.iUsernameTextbox.Text = iDefaultUsername;
                }
                else
                {
                    this.iUsernameTextbox.Text = aUsername;
                }

                if (this.iUsernameTextbox.Text == this.iDefaultUsername)
                {
                    this.iPasswordTextbox.Text = this.iDefaultPassword;
                }
                else
                {
                    this.iPasswordTextbox.Text = String.Empty;
                }
            }

            // Focus goes to the first field that still needs input.
            if (String.IsNullOrEmpty(this.iUsernameTextbox.Text))
            {
                this.iUsernameTextbox.Focus();
            }
            else
            {
                this.iPasswordTextbox.Focus();
            }

            // The box is ticked when no default exists yet, or when the shown username is the
            // default.
            this.iIsDefaultCredentialsCheckbox.Toggled = String.IsNullOrEmpty(this.iDefaultUsername) || this.iUsernameTextbox.Text == this.iDefaultUsername;
            // An empty field here sets IsValid false, which puts error borders on both boxes.
            this.IsValid = this.iUsernameTextbox.Text != string.Empty && iPasswordTextbox.Text != string.Empty;
            this.iUsernameClearLabel.Visible = this.iUsernameTextbox.Text != string.Empty;
            this.iPasswordClearLabel.Visible = this.iPasswordTextbox.Text != string.Empty;

            // Showing the form always restores the login button in place of the spinner.
            this.HideSpinner();
        }

        public void Hide()
        {
            this.iContainer.Visible = false;
            // Blurring both boxes keeps focus from staying in a hidden input.
            this.iUsernameTextbox.Blur();
            this.iPasswordTextbox.Blur();
        }

        #region Spinner

        /// <summary>
        /// Repeated calls add only one spinner, because iSpinnerContainer is non-null while it is
        /// showing. The login button is hidden while the spinner sits in its container.
        /// </summary>
        public void ShowSpinner()
        {
            if (this.iSpinnerContainer == null)
            {
                this.iLoginButton.Visible = false;
                iSpinnerContainer = iAppTab.TabHandler.Handler.CreateContainer().WithClass("credentials-spinner");
                iSpinnerContainer.Add(new SpinnerWidget(iAppTab.TabHandler, "spinner-sm", false));
                this.iLoginButtonContainer.Add(iSpinnerContainer);
            }
        }

        /// <summary>
        /// Reverses ShowSpinner and resets the field, so a later ShowSpinner builds a new spinner.
        /// </summary>
        public void HideSpinner()
        {
            if (this.iSpinnerContainer != null)
            {
                this.iLoginButton.Visible = true;
                iLoginButtonContainer.FindAndRemoveChild(iSpinnerContainer);
                iSpinnerContainer = null;
            }
        }

        #endregion Spinner

        public string Username
        {
            get
            {
                return this.iUsernameTextbox.Text;
            }
        }

        public string Password
        {
            get
            {
                return this.iPasswordTextbox.Text;
            }

            // Setting a password forgets the remembered default password. After that, a Show that
            // reloads the default username fills in an empty password.
            set
            {
                this.iPasswordTextbox.Text = value;
                this.iDefaultPassword = string.Empty;
                this.iPasswordClearLabel.Visible = this.iPasswordTextbox.Text != string.Empty;
            }
        }

        public bool IsDefaultCredentials
        {
            get
            {
                return this.iIsDefaultCredentialsCheckbox.Toggled;
            }
        }

        public bool ShowErrorLabel
        {
            set
            {
                this.iErrorLabel.Visible = value;
            }
        }

        /// <summary>
        /// The setter acts only when the value changes. True removes the error border class from
        /// both boxes, and false adds it to both.
        /// </summary>
        public bool IsValid
        {
            set
            {
                if (iIsValid != value)
                {
                    this.iIsValid = value;
                    if (this.iIsValid)
                    {
                        iUsernameTextbox.RemoveClass("common-border-error");
                        iPasswordTextbox.RemoveClass("common-border-error");
                    }
                    else
                    {
                        iUsernameTextbox.AddClass("common-border-error");
                        iPasswordTextbox.AddClass("common-border-error");
                    }
                }
            }
        }

        public string Id
        {
            get
            {
                return this.iContainer.Id;
            }
        }

        public bool Visible
        {
            get
            {
                return this.iContainer.Visible;
            }
        }

        public void Dispose()
        {
            // Clears the container's children.
            iContainer.Clear();
        }

        #endregion Public Functions

        #region Private Functions

        void OnLogin()
        {
            // Any error border is cleared before each attempt.
            this.IsValid = true;
            this.iUsernameTextbox.Blur();
            this.iPasswordTextbox.Blur();
            // The login action runs only when it is set and both fields have text.
            if (this.iLoginAction != null
                && !String.IsNullOrEmpty(this.iUsernameTextbox.Text)
                && !String.IsNullOrEmpty(this.iPasswordTextbox.Text))
            {
                this.iLoginAction();
            }
            // This runs even when no login was attempted. For example, pressing Enter with an
            // empty password while the box is ticked records an empty default password.
            this.SaveDefaults();
        }

        void SaveDefaults()
        {
            // Nothing is recorded while the checkbox is unticked.
            if (this.iIsDefaultCredentialsCheckbox.Toggled)
            {
                this.iDefaultPassword = this.iPasswordTextbox.Text;

                // The callback runs only on a real change, so repeating a login with the same
                // username does not rewrite it.
                if (this.iDefaultUsername != this.iUsernameTextbox.Text)
                {
                    this.iSetDefaultUsername(this.iUsernameTextbox.Text);
                }

                this.iDefaultUsername = this.iUsernameTextbox.Text;
            }
        }

        #endregion Private Functions
    }
}

/*
 * Builds a dialog that shows the signed-in username and a Logout button. The dialog opens anchored
 * top right to the button widget passed in, over a clear backdrop, with an arrow element pointing
 * up at the button. The logout button invokes the supplied action directly.
 * CredentialsPopoverButtonWidget uses that action to tear the popover down. Show and Hide open and
 * close the same dialog instance, and Username updates the label in place.
 */
using System;
using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Widgets
{
    public class CredentialsPopoverWidget : IControl
    {

        #region Globals

        private readonly JDialog iDialog;
        private readonly JBorderLayout iDialogLayout;
        private readonly JButton iLogoutButton;
        private readonly ILabelControl iUsernameLabel;
        #endregion Globals

        #region Constructor

        public CredentialsPopoverWidget(AppTab aAppTab, CredentialsPopoverButtonWidget aButton, string aServiceName, string aUsername, Action aLogoutAction)
        {
            // The button widget serves both as the position reference and as the open button, so
            // the dialog is anchored to it.
            this.iDialog = aAppTab.TabHandler.HandlerOhJ.CreateDialog(new JDialogOptions() { Position = aButton, OpenBtn = aButton, BackDropCssClass = "clearbackdrop", Anchor = "topright" }).WithClass("common-fixed-element widget-credentials-dialog");
            // The arrow is added before the layout, so it comes ahead of the body in the dialog.
            this.iDialog.Add(aAppTab.TabHandler.Handler.CreateContainer().WithClass(" widget-popover-arrow widget-popover-arrow-top widget-popover-arrow-pullright"));
            this.iDialogLayout = aAppTab.TabHandler.HandlerOhJ.CreateBorderLayout(new JBorderLayoutOptions());

            IContainerControl dialogBody = aAppTab.TabHandler.Handler.CreateContainer().WithClass("widget-credentials-dialog-body common-background");
            IContainerControl dialogUserName = aAppTab.TabHandler.Handler.CreateContainer().WithClass("common-text credentials-username");
            dialogBody.Add(dialogUserName);
            this.iUsernameLabel = aAppTab.TabHandler.Handler.CreateLabel(aUsername);
            dialogUserName.Add(this.iUsernameLabel);
            this.iLogoutButton = aAppTab.TabHandler.HandlerOhJ.CreateButton("Logout", new JButtonOptions()).WithClass("common-background button-submit common-border-link text-center common-text");
            // No null check is made here, so the action is invoked exactly as passed in.
            this.iLogoutButton.Vclick += (s, e) => { aLogoutAction(); };
            dialogBody.Add(this.iLogoutButton);
            // The body goes into the layout's middle region, which is then given full width and
            // the common background.
            this.iDialogLayout.Middle.Add(dialogBody);
            this.iDialogLayout.Middle.AddClass("common-background full-width");
            this.iDialog.Add(this.iDialogLayout);
        }
        #endregion Constructors

        #region Public Properties

        public String Username
        {
            set
            {
                // Changes the label text in place, so an open dialog shows the new name without
                // being rebuilt.
                this.iUsernameLabel.Text = value;
            }
        }

        public String Id
        {
            get
            {
                return this.iDialog.Id;
            }
        }

        #endregion Public Properties

        #region Public Functions

        public void Show()
        {
            this.iDialog.OpenDialog();
        }

        public void Hide()
        {
            this.iDialog.CloseDialog();
        }

        public void Dispose()
        {
            // Disposes the dialog itself.
            this.iDialog.Dispose();
        }
        #endregion Public Functions
    }
}

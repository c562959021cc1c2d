/*
 * Renders a user-icon button that builds a CredentialsPopoverWidget on its first click, adds it to
 * the supplied popover container, and opens it on every click. The logout callback given to the
 * popover runs the caller's logout action, then closes, removes and drops the popover. The next
 * click therefore builds a new one from the latest username. Setting Username stores the value for
 * future popovers and also updates a live one.
 */
using System;
using CyreTro.Os.App;
using CyreTro.Os.Platform;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Widgets
{
    public class CredentialsPopoverButtonWidget : IControl
    {
        private static String kDefaultImage = "icon-User";

        private readonly IContainerControl iPopoverContainer;
        private readonly IContainerControl iButtonContainer;
        private readonly ILabelControl iCredentialsImage;

        /// <summary>
        /// Kept here so a popover created later starts with the most recent username.
        /// </summary>
        private String iUsername;
        /// <summary>
        /// Null before the first click, after a logout and after Dispose.
        /// </summary>
        private CredentialsPopoverWidget iPopover;

        public CredentialsPopoverButtonWidget(AppTab aAppTab, IContainerControl aPopoverContainer, string aServiceName, Action aLogoutAction)
        {
            this.iPopoverContainer = aPopoverContainer;
            this.iButtonContainer = aAppTab.TabHandler.Handler.CreateContainer().WithClass("common-link right btn-credentials");
            this.iCredentialsImage = aAppTab.TabHandler.Handler.CreateLabel(String.Empty).WithClass(kDefaultImage);
            this.iButtonContainer.Add(this.iCredentialsImage);
            this.iButtonContainer.Click += (s, e) =>
            {
                if (this.iPopover == null)
                {
                    // The closure reads this.iPopover when it runs, so it closes and removes
                    // whichever popover is current.
                    this.iPopover = new CredentialsPopoverWidget(aAppTab, this, aServiceName, this.iUsername, () =>
                    {
                        if (aLogoutAction != null)
                        {
                            aLogoutAction();
                        }

                        this.iPopover.Hide();
                        this.iPopoverContainer.FindAndRemoveChild(this.iPopover);
                        this.iPopover = null;
                    });
                    this.iPopoverContainer.Add(this.iPopover);
                }

                // Runs on every click, reopening the existing popover rather than creating another
                // one.
                this.iPopover.Show();
            };
        }

        #region Public Properties

        public IContainerControl Container
        {
            get
            {
                return this.iButtonContainer;
            }
        }

        public String Id
        {
            get
            {
                return this.iButtonContainer.Id;
            }
        }

        public String Username
        {
            set
            {
                this.iUsername = value;
                // A popover that has not been created yet picks up the value from iUsername when
                // it is built.
                if (this.iPopover != null)
                {
                    this.iPopover.Username = value;
                }
            }
        }

        #endregion Public Properties

        #region Public Functions

        public void Dispose()
        {
            // Removes any live popover from the shared container before the button's own children
            // are cleared.
            if (this.iPopover != null)
            {
                this.iPopoverContainer.FindAndRemoveChild(this.iPopover);
                this.iPopover = null;
            }

            this.iButtonContainer.Clear();
        }

        #endregion Public Functions
    }
}

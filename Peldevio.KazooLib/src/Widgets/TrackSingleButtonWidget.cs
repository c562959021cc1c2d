/*
 * Builds an icon-and-text button for a track action that shows a spinner while the action runs and
 * then a timed message or error. A click shows the spinner before calling the caller's action. The
 * caller later hides the spinner and sets text with SetMessage or SetError before calling
 * ShowMessage or ShowError, which hand the message container to a new VisibilityTimer. InProgress
 * is true while either the spinner or the message container is visible.
 */
#region Using Directives

using System;

using Peldevio.KazooLib.Lib;

using CyreTro.Os.App;
using CyreTro.Org;

#endregion

namespace Peldevio.KazooLib.Widgets
{
    public class TrackSingleButtonWidget: IControl, IDisposable
    {
        private JButtonContainer iContainer;
        private readonly ILabelControl iIcon;
        private readonly ILabelControl iLabel;
        private AppTab iAppTab;
        private SpinnerWidget iLoader;
        private IContainerControl iMessageContainer;
        private ILabelControl iMessage;
        /// <summary>
        /// Holds the most recent timer made by ShowMessage or ShowError, and Dispose releases it.
        /// Null until one of those has been called.
        /// </summary>
        private VisibilityTimer iTimer;

        /// <summary>
        /// These three timing values are passed unchanged to every VisibilityTimer this widget
        /// creates.
        /// </summary>
        private uint iMessageVisibleTime;
        private uint iMessageFadeIn;
        private uint iMessageFadeOut;

        public TrackSingleButtonWidget(AppTab aAppTab
            , string aLabel
            , string aCssClass
            , Action aOnClick
            , uint aMessageVisibleTime
            , uint aMessageFadeIn
            , uint aMessageFadeOut)
        {
            iAppTab = aAppTab;
            iContainer = iAppTab.TabHandler.HandlerOhJ.CreateButtonContainer().WithClass("icontext-lg common-link");
            // An empty label whose CSS class draws the icon. ToggleCssClass later adds or removes
            // classes on it.
            iIcon = iAppTab.TabHandler.Handler.CreateLabel(string.Empty).WithClass(aCssClass);
            iContainer.Add(iIcon);
            iLabel = iAppTab.TabHandler.Handler.CreateLabel(aLabel).WithClass("icontext-lg-text");
            iContainer.Add(iLabel);
            iLoader = new SpinnerWidget(iAppTab.TabHandler, "spinner-md album-actions-widget-loader", false);
            iLoader.Visible = false;
            iMessageContainer = iAppTab.TabHandler.Handler.CreateContainer().WithClass("album-actions-widget-messagecontainer");
            iMessage = iAppTab.TabHandler.Handler.CreateLabel(string.Empty).WithClass("album-actions-widget-message");
            iMessageContainer.Visible = false;
            iMessageContainer.Add(iMessage);
            // The children end up in the order icon, label, spinner, message container, and the
            // spinner and message both start hidden.
            iContainer.Add(iLoader);
            iContainer.Add(iMessageContainer);

            iMessageVisibleTime = aMessageVisibleTime;
            iMessageFadeIn = aMessageFadeIn;
            iMessageFadeOut = aMessageFadeOut;

            // The spinner is shown before aOnClick runs, so InProgress already reports true inside
            // the callback.
            iContainer.Vclick += (s, e) =>
                {
                    iLoader.Visible = true;
                    aOnClick();
                };
        }

        public void ToggleCssClass(string aCssClass, bool aOn)
        {
            if (aOn)
            {
                iIcon.AddClass(aCssClass);
            }
            else
            {
                iIcon.RemoveClass(aCssClass);
            }
        }

        public void SetLabel(string aLabel)
        {
            iLabel.Text = aLabel;
        }

        public void HideSpinner()
        {
            iLoader.Visible = false;
        }

        public void ShowSpinner()
        {
            iLoader.Visible = true;
        }

        public void ShowMessage(Action aOnComplete)
        {
            iTimer = new VisibilityTimer(iMessageContainer, iAppTab.TabHandler.Handler.WatchableThread, iMessageFadeIn, iMessageFadeOut, aOnComplete);
            iTimer.Show(iMessageVisibleTime);
        }

        public void ShowError(Action aOnComplete)
        {
            iTimer = new VisibilityTimer(iMessageContainer, iAppTab.TabHandler.Handler.WatchableThread, iMessageFadeIn, iMessageFadeOut, aOnComplete);
            iTimer.Show(iMessageVisibleTime);
        }

        public void SetMessage(string aMessage)
        {
            // Removing the error class keeps a plain message from inheriting styling left by an
            // earlier SetError.
            iMessage.RemoveClass("album-actions-widget-message-error");
            iMessage.Text = aMessage;
        }

        public void SetError(string aMessage)
        {
            iMessage.AddClass("album-actions-widget-message-error");
            iMessage.Text = aMessage;
        }

        public bool InProgress()
        {
            // Stays true through the whole timed message display, not only while the spinner is
            // up.
            return iLoader.Visible || iMessageContainer.Visible;
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        public IContainerControl Container
        {
            get { return iContainer; }
        }

        public void Dispose()
        {
            // Null when no message or error was ever shown.
            if (iTimer != null)
            {
                iTimer.Dispose();
                iTimer = null;
            }
            iContainer.Dispose();
        }
    }
}

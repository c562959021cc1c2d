/*
 * Builds a large button from a container holding an icon label and a text label, plus a badge
 * label added on demand. A non-empty Badge value creates or updates the badge, and an empty value
 * hides it. Hiding has two phases: the badge is made invisible so its fade runs, then a timer
 * removes it from the container. The Badge setter, SetBadgeTimer and the hide path all share
 * iTimer, so each one replaces or disposes the pending timer.
 */
namespace Peldevio.KazooLib.Widgets
{
    using System;

    using CyreTro.Os.App;
    using CyreTro.Org;

    using Peldevio.KazooLib.Lib;

    public class LargeIconButtonWidget : IControl, IDisposable   
    {
        public LargeIconButtonWidget(AppTab aAppTab, string aCss, string aIconCss, string aText)
        {
            iAppTab = aAppTab;

            // The caller's aCss is appended after the fixed classes, so an empty string still
            // gives a valid class list.
            iContainer = iAppTab.TabHandler.HandlerOhJ.CreateContainer().WithClass(String.Format("icontext-lg pull-left common-link {0}", aCss));
            iContainer.Add(iAppTab.TabHandler.HandlerOhJ.CreateLabel(String.Empty).WithClass(aIconCss));
            iContainer.Add(iAppTab.TabHandler.HandlerOhJ.CreateLabel(aText).WithClass("icontext-lg-text"));
        }

        /// <summary>
        /// This property is write-only. The flag is kept so that a badge created later by Badge
        /// gets the same error class.
        /// </summary>
        public bool Error
        {
            set
            {
                iError = value;

                if (iBadge != null)
                {
                    if (iError)
                        ((IBasicControl)iBadge).AddClass("common-error");
                    else
                        ((IBasicControl)iBadge).RemoveClass("common-error");
                }
            }
        }

        public string Badge
        {
            set
            {
                // Any pending hide or remove timer is cancelled first, so an earlier SetBadgeTimer
                // does not hide the new value.
                if (iTimer != null)
                {
                    iTimer.Dispose();
                    iTimer = null;
                }

                if (value.Length > 0)
                {
                    if (iBadge == null)
                    {
                        // The label is built once and reused. Later values only change its text,
                        // until RemoveBadge clears iBadge.
                        iBadge = iAppTab.TabHandler.Handler.CreateLabel(value).WithClass("badge");
                        ((IBasicControl)iBadge).FadeOut = 500; // refers to the fade-out animation.
                        iContainer.Add(iBadge);
                    }
                    else
                        iBadge.Text = value;

                    ((IBasicControl)iBadge).Visible = true;

                    // The error class is reapplied on every update, so an Error value set before
                    // the badge existed still shows.
                    if (iError)
                        ((IBasicControl)iBadge).AddClass("common-error");
                    else
                        ((IBasicControl)iBadge).RemoveClass("common-error");
                }
                else if (iBadge != null)
                    HideBadge();
            }
        }

        /// <summary>
        /// Hides the badge after aTimeout, then removes it after the fade. Setting Badge again
        /// cancels this timer; calling this again disposes the earlier timer before starting a new
        /// one.
        /// </summary>
        public void SetBadgeTimer(uint aTimeout)
        {
            if (iTimer != null)
            {
                iTimer.Dispose();
                iTimer = null;
            }

            // For example, SetBadgeTimer(3000) hides the badge after 3000 and removes it 500
            // later.
            iTimer = new WatchableTimer(iAppTab.Network, () => { HideBadge(); });
            iTimer.FireIn(aTimeout);
        }

        private void DoHideBadge()
        {
            iTimer = new WatchableTimer(iAppTab.Network, () => { RemoveBadge(); });
            iTimer.FireIn(500); // matches the badge fade-out duration.
        }

        private void HideBadge()
        {
            if (iBadge != null)
                ((IBasicControl)iBadge).Visible = false;

            DoHideBadge();
        }

        private void RemoveBadge()
        {
            if (iBadge != null)
            {
                // Once iBadge is null, the next non-empty Badge builds a fresh label.
                iContainer.FindAndRemoveChild(iBadge);
                iBadge = null;
            }

            if (iTimer != null)
            {
                iTimer.Dispose();
                iTimer = null;
            }
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        public JContainer Container
        {
            get { return iContainer; }
        }

        public void Dispose()
        {
            // Any badge and pending timer are dropped before the container itself is disposed.
            RemoveBadge();
            iContainer.Dispose();
        }

        private AppTab iAppTab;
        private JContainer iContainer;
        private ILabelControl iBadge;
        private bool iError;
        private WatchableTimer iTimer;
    }
}

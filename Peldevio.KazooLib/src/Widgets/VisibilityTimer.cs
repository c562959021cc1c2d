/*
 * Shows a control and, if given a timeout, hides it again once that timeout expires. After hiding,
 * it waits for the fade-out to finish and then runs a completion callback. The constructor sets
 * the control's fade durations and starts it hidden. Show(uint) re-arms a shared timer, and that
 * timer's callback starts a second timer for the fade.
 */
using System;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Widgets
{
    public class VisibilityTimer : IDisposable
    {
        private readonly IBasicControl iBasicControl;
        private readonly WatchableTimer iTimer;
        private WatchableTimer iFadeTimer;

        /// <summary>
        /// The empty delegate means the hide path can always call the completion callback without a
        /// null check.
        /// </summary>
        public VisibilityTimer(IBasicControl aBasicControl, IWatchableThread aWatchableThread, uint aFadeIn,
                               uint aFadeOut)
            : this(aBasicControl, aWatchableThread, aFadeIn, aFadeOut, delegate {})
        {}

        public VisibilityTimer(IBasicControl aBasicControl, IWatchableThread aWatchableThread, uint aFadeIn,
                               uint aFadeOut, Action aOnComplete)
        {
            iBasicControl = aBasicControl;
            iBasicControl.FadeIn = aFadeIn;
            iBasicControl.FadeOut = aFadeOut;
            iBasicControl.Visible = false;

           // When the timeout expires, the control is hidden. A fresh fade timer is then created
           // with the same aFadeOut value given to the control's FadeOut, so the callback runs
           // after the fade-out time.
           iTimer = new WatchableTimer(
                        aWatchableThread,
                        () => {
                            iBasicControl.Visible = false;
                            iFadeTimer = new WatchableTimer(
                                            aWatchableThread,
                                            () =>
                                            {
                                                aOnComplete();
                                            });
                            iFadeTimer.FireIn(aFadeOut);
                        });
        }

        /// <summary>
        /// Without a timeout, nothing in this class hides the control again.
        /// </summary>
        public void Show()
        {
            iBasicControl.Visible = true;
        }

        public void Show(uint aTimeout)
        {
            Show();
            iTimer.FireIn(aTimeout);
        }

        /// <summary>
        /// The fade timer exists only after the main timer has fired at least once, so it may still
        /// be null here.
        /// </summary>
        public void Dispose()
        {
            iTimer.Dispose();

            if (iFadeTimer != null)
            {
                iFadeTimer.Dispose();
            }
        }
    }
}

/*
 * Drives skip-forward, skip-back and play buttons from the current room's controller, and sends
 * transport commands when they are clicked. Source control gates a transport-state watch. Each
 * transport-state report sets the cached playing flag, refreshes the play icon and rebuilds the
 * CanPause and CanSkip watches. The play button is a toggle: while playing it pauses if the
 * controller can pause and stops otherwise, and while not playing it plays. RefreshPlayTransport
 * keeps the icon in step with the same two flags, and all buttons start and end disabled with the
 * play icon.
 */
using System;

using CyreTro.Org;
using CyreTro.Widget.Nodes.Dlna;

namespace Peldevio.KazooLib.Lib
{
    /// <summary>
    /// Binding for bringing all common transport controls together
    /// </summary>
    public class TransportBinding : ControlBinding
    {
        private readonly JButton iSkipForwardBtn;
        private readonly JButton iSkipBackwardBtn;
        private readonly JButton iPlayBtn;
        /// <summary>
        /// True for the Buffering, Playing and Waiting states; PlayClick uses it to choose between
        /// play and pause or stop.
        /// </summary>
        private bool iCurrentlyPlaying;
        /// <summary>
        /// Last CanPause report, which decides between pause and stop for both the click and the
        /// icon.
        /// </summary>
        private bool iCanPause;
        private CyreTro.Os.App.Binding<string> iTransportStateBinding = null;
        private CyreTro.Os.App.Binding<bool> iCanPauseBinding = null;
        private CyreTro.Os.App.Binding<bool> iSourceControlBinding = null;
        private CyreTro.Os.App.Binding<bool> iCanSkipBinding = null;

        public TransportBinding(JButton aSkipForwardBtn, JButton aSkipBackwardBtn, JButton aPlayBtn)
        {
            iSkipForwardBtn = aSkipForwardBtn;
            iSkipBackwardBtn = aSkipBackwardBtn;
            iPlayBtn = aPlayBtn;

            // All buttons stay disabled until Bind runs and a source-control report enables them.
            iSkipBackwardBtn.Disabled = true;
            iPlayBtn.Disabled = true;
            iSkipForwardBtn.Disabled = true;
        }

        protected override void Bind(IRoomController aCurrentRoom)
        {
            iSkipForwardBtn.Vclick += SkipForwardClick;
            iSkipBackwardBtn.Vclick += SkipBackClick;
            iPlayBtn.Vclick += PlayClick;

            iSourceControlBinding = new CyreTro.Os.App.Binding<bool>(aCurrentRoom.Controller.HasSourceControl, hasSourceControl =>
            {
                if (iTransportStateBinding != null)
                {
                    iTransportStateBinding.Dispose();
                    iTransportStateBinding = null;
                }

                if (hasSourceControl)
                {
                    // All three buttons are enabled as soon as source control exists; the CanSkip
                    // watch below may then disable the skip buttons again.
                    iSkipForwardBtn.Disabled = false;
                    iSkipBackwardBtn.Disabled = false;
                    iPlayBtn.Disabled = false;

                    iTransportStateBinding = new CyreTro.Os.App.Binding<string>(aCurrentRoom.Controller.TransportState, transportState =>
                    {
                        switch (transportState)
                        {
                            // Stopped and Paused count as not playing, as does any unlisted state
                            // through the default case.
                            case "Stopped":
                            case "Paused":
                                iCurrentlyPlaying = false;
                                RefreshPlayTransport(false);
                                break;
                            case "Buffering":
                            case "Playing":
                            case "Waiting":
                                iCurrentlyPlaying = true;
                                RefreshPlayTransport(true);
                                break;
                            default:
                                iCurrentlyPlaying = false;
                                RefreshPlayTransport(false);
                                break;
                        }

                        // Rebuilt on every state report, so CanPause and CanSkip are re-read after
                        // each transition.
                        if (iCanPauseBinding != null)
                        {
                            iCanPauseBinding.Dispose();
                            iCanPauseBinding = null;
                        }

                        if (iCanSkipBinding != null)
                        {
                            iCanSkipBinding.Dispose();
                            iCanSkipBinding = null;
                        }

                        iCanPauseBinding = new CyreTro.Os.App.Binding<bool>(aCurrentRoom.Controller.CanPause, canPause =>
                        {
                            iCanPause = canPause;
                            // The icon is redrawn from the cached playing flag, because a change
                            // in pause ability alone switches the icon between pause and stop.
                            RefreshPlayTransport(iCurrentlyPlaying);
                        });

                        iCanSkipBinding = new CyreTro.Os.App.Binding<bool>(aCurrentRoom.Controller.CanSkip, canSkip =>
                        {
                            iSkipForwardBtn.Disabled = !canSkip;
                            iSkipBackwardBtn.Disabled = !canSkip;
                        });
                    });
                }
                else
                {
                    iSkipForwardBtn.Disabled = true;
                    iSkipBackwardBtn.Disabled = true;
                    iPlayBtn.Disabled = true;
                    // Losing source control resets the play button to the play icon as well as
                    // disabling it.
                    iPlayBtn.RemoveClass("icon-Stop icon-Pause");
                    iPlayBtn.AddClass("icon-Play");
                }
            });
        }

        protected override void UnBind()
        {
            iSkipForwardBtn.Vclick -= SkipForwardClick;
            iSkipBackwardBtn.Vclick -= SkipBackClick;
            iPlayBtn.Vclick -= PlayClick;

            iSkipForwardBtn.Disabled = true;
            iSkipBackwardBtn.Disabled = true;
            iPlayBtn.Disabled = true;

            iPlayBtn.RemoveClass("icon-Stop icon-Pause");
            iPlayBtn.AddClass("icon-Play");

            if (iSourceControlBinding != null)
            {
                iSourceControlBinding.Dispose();
                iSourceControlBinding = null;
            }

            if (iTransportStateBinding != null)
            {
                iTransportStateBinding.Dispose();
                iTransportStateBinding = null;
            }

            if (iCanPauseBinding != null)
            {
                iCanPauseBinding.Dispose();
                iCanPauseBinding = null;
            }

            if (iCanSkipBinding != null)
            {
                iCanSkipBinding.Dispose();
                iCanSkipBinding = null;
            }

            iSkipForwardBtn.Disabled = true;
            iSkipBackwardBtn.Disabled = true;
            iPlayBtn.Disabled = true;
        }

        /// <summary>
        /// Calls Next only while the button is enabled, which the CanSkip watch controls.
        /// </summary>
        private void SkipForwardClick(object sender, EventArgs args)
        {
            if (!iSkipForwardBtn.Disabled)
            {
                iCurrentRoom.Controller.Next();
            }
        }

        private void SkipBackClick(object sender, EventArgs args)
        {
            if (!iSkipBackwardBtn.Disabled)
            {
                iCurrentRoom.Controller.Previous();
            }
        }

        /// <summary>
        /// Disabled clicks are ignored. For example, in state "Playing" with CanPause false a click
        /// sends Stop, and in state "Paused" it sends Play.
        /// </summary>
        private void PlayClick(object sender, EventArgs args)
        {
            if (!iPlayBtn.Disabled)
            {
                if (iCurrentlyPlaying)
                {
                    if (iCanPause)
                    {
                        iCurrentRoom.Controller.Pause();
                    }
                    else
                    {
                        iCurrentRoom.Controller.Stop();
                    }
                }
                else
                {
                    iCurrentRoom.Controller.Play();
                }
            }
        }

        /// <summary>
        /// When not playing, the button shows the play icon. When playing, it shows pause if the
        /// controller can pause and stop otherwise, and the other class of that pair is removed.
        /// </summary>
        private void RefreshPlayTransport(bool aPlay)
        {
            if (!aPlay)
            {
                iPlayBtn.RemoveClass("icon-Stop icon-Pause");
                iPlayBtn.AddClass("icon-Play");
            }
            else
            {
                iPlayBtn.RemoveClass("icon-Play");
                if (iCanPause)
                {
                    iPlayBtn.AddClass("icon-Pause");
                    iPlayBtn.RemoveClass("icon-Stop");
                }
                else
                {
                    iPlayBtn.AddClass("icon-Stop");
                    iPlayBtn.RemoveClass("icon-Pause");
                }
            }
        }
    }
}

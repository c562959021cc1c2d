/*
 * Mirrors the current room's playback position onto a progress control. HasTime gates a duration
 * watch, and the duration watch gates a seconds watch. A separate source-control watch gates a
 * transport-state watch, which switches the control to indeterminate while buffering. Each outer
 * callback disposes the inner watches it owns before creating new ones. The constructor hides the
 * control, and UnBind releases all watches and leaves it hidden, determinate and at zero.
 */
using System;

using CyreTro.Os.App;
using CyreTro.Org;

namespace Peldevio.KazooLib.Lib
{
    public class ProgressBinding : ControlBinding
    {
        private readonly IProgress iProgress;
        private Binding<uint> iSecondsBinding = null;
        private Binding<uint> iDurationBinding = null;
        private Binding<string> iTransportStateBinding = null;
        private Binding<bool> iHasTimeBinding = null;
        private Binding<bool> iSourceControlBinding = null;
        /// <summary>
        /// When true, the control is hidden for a zero duration and shown again for a positive one.
        /// When false, visibility is left as the HasTime callback set it.
        /// </summary>
        private bool iHideIfNoDuration;

        public ProgressBinding(IProgress aProgress, bool aHideIfNoDuration)
        {
            iProgress = aProgress;
            iHideIfNoDuration = aHideIfNoDuration;

            iProgress.Visible = false;
        }

        protected override void Bind(IRoomController aCurrentRoom)
        {
            iSourceControlBinding = new Binding<bool>(aCurrentRoom.Controller.HasSourceControl, hasSourceControl =>
            {
                if (iTransportStateBinding != null)
                {
                    iTransportStateBinding.Dispose();
                    iTransportStateBinding = null;
                }

                if (hasSourceControl)
                {
                    iTransportStateBinding = new Binding<string>(aCurrentRoom.Controller.TransportState, transportState =>
                    {
                        // Only the exact string "Buffering" turns on indeterminate mode; every
                        // other state turns it off.
                        switch (transportState)
                        {
                            case "Buffering":
                                iProgress.SetIndeterminate(true);
                                break;

                            default:
                                iProgress.SetIndeterminate(false);
                                break;
                        }
                    });
                }
                else
                {
                    // Without source control the transport state is not watched, so indeterminate
                    // mode is cleared here.
                    iProgress.SetIndeterminate(false);
                }
            });

            iHasTimeBinding = new Binding<bool>(aCurrentRoom.Time.HasTime, hasTime =>
            {
                if (iDurationBinding != null)
                {
                    iDurationBinding.Dispose();
                    iDurationBinding = null;
                }

                if (iSecondsBinding != null)
                {
                    iSecondsBinding.Dispose();
                    iSecondsBinding = null;
                }

                // Each HasTime report resets the value and shows the control, even when hasTime is
                // false. In that case no duration or seconds watch is created, so the control
                // stays at zero.
                iProgress.Value = 0;
                iProgress.Visible = true;

                if (hasTime)
                {
                    iDurationBinding = new Binding<uint>(aCurrentRoom.Time.Duration, duration =>
                    {
                        // A new duration replaces the seconds watch, so the seconds callback
                        // captures the new duration value.
                        if (iSecondsBinding != null)
                        {
                            iSecondsBinding.Dispose();
                            iSecondsBinding = null;
                        }

                        if (duration > 0)
                        {
                            if (iHideIfNoDuration)
                            {
                                iProgress.Visible = true;
                            }
                            // MaxValue is only updated for positive durations. For zero it keeps
                            // its previous value, but the seconds callback below then forces the
                            // value to zero.
                            iProgress.MaxValue = (int)duration;
                        }
                        else
                        {
                            if (iHideIfNoDuration)
                            {
                                iProgress.Visible = false;
                            }
                        }

                        iSecondsBinding = new Binding<uint>(aCurrentRoom.Time.Seconds, seconds =>
                        {
                            if (duration > 0)
                            {
                                // The position wraps at the duration: with a duration of 200 and a
                                // reported 250 seconds, the value is 250 % 200 = 50. The seconds
                                // are cast to int before the remainder is taken.
                                iProgress.Value = (int)seconds % iProgress.MaxValue;
                            }
                            else
                            {
                                iProgress.Value = 0;
                            }
                        });
                    });
                }
            });
        }

        protected override void UnBind()
        {
            if (iTransportStateBinding != null)
            {
                iTransportStateBinding.Dispose();
                iTransportStateBinding = null;
            }

            if (iSourceControlBinding != null)
            {
                iSourceControlBinding.Dispose();
                iSourceControlBinding = null;
            }

            if (iHasTimeBinding != null)
            {
                iHasTimeBinding.Dispose();
                iHasTimeBinding = null;
            }

            if (iDurationBinding != null)
            {
                iDurationBinding.Dispose();
                iDurationBinding = null;
            }

            if (iSecondsBinding != null)
            {
                iSecondsBinding.Dispose();
                iSecondsBinding = null;
            }

            iProgress.SetIndeterminate(false);
            iProgress.Value = 0;
            iProgress.Visible = false;
        }
    }
}

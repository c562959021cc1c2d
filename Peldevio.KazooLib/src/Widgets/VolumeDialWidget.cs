/*
 * Shows a volume dial for one room or the master output and turns user input into calls on an
 * IVolumeController. The label click, the hold buttons and the dial rotation all send mute or
 * volume changes to the controller. Bindings on the controller's volume limit, volume and mute
 * values then redraw the label, the circular progress and the muted styling. The controls are
 * created before the bindings because the binding callbacks write to iVolumeLabel, iProgress and
 * iContainer.
 */
using System;

using Peldevio.KazooLib.Lib;

using CyreTro.Org;
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Widgets
{
    public class VolumeDialWidget : IControl, IDisposable
    {
        private readonly TabHandlers iHandlers;
        private readonly IVolumeController iVolumeController;
        private readonly bool iIsMaster;
        private readonly bool iLargeDial;
        private readonly bool iMultiroom;

        private JContainer iContainer;
        /// <summary>
        /// Last mute state reported by the mute binding. The label click inverts it to request the
        /// opposite state.
        /// </summary>
        private bool iCurrentlyMuted;
        private Binding<uint> iVolumeLimitBinding;
        private Binding<uint> iVolumeBinding;
        private Binding<bool> iMuteBinding;

        private JButton iVolumeLabel;
        private JProgress iProgress;

        public VolumeDialWidget(AppTab aAppTab, bool aIsMaster, bool aLargeDial, bool aMultiroom, IVolumeController aVolumeController)
        {
            iHandlers = aAppTab.TabHandler;
            iIsMaster = aIsMaster;
            iLargeDial = aLargeDial;
            iMultiroom = aMultiroom;
            iVolumeController = aVolumeController;
            CreateControls();
            BindControls();
        }

        private void CreateControls()
        {
            var dial = iHandlers.HandlerOhJ.CreateDial(new JDialOptions());

            // Builds the CSS class list from the flags. For example, a large multiroom master dial
            // gives "volumedial volumedial-master ", and a small dial gives "volumedial
            // volumedial-sm ". The master and room classes are only added for large dials.
            iContainer =
                iHandlers.HandlerOhJ.CreateContainer().WithClass(
                    "volumedial " +
                    (iLargeDial ? "" : "volumedial-sm ") +
                    (iMultiroom && iLargeDial && iIsMaster ? "volumedial-master " : "") +
                    (iMultiroom && iLargeDial && !iIsMaster ? "volumedial-room " : "")
                );
            var circle = iHandlers.HandlerOhJ.CreateContainer().WithClass("volumedial-inner");
            iVolumeLabel = iHandlers.HandlerOhJ.CreateButton(string.Empty).WithClass("volumedial-number common-text-strong common-link");
            circle.Add(iVolumeLabel);
            iProgress = iHandlers.HandlerOhJ.CreateProgress(new JProgressOptions { Circular = true });
            // The progress bar always works in percent. The volume binding scales the raw volume
            // against the limit to fit this range.
            iProgress.MaxValue = 100;

            circle.Add(iProgress);
            circle.Add(dial);

            iContainer.Add(circle);

            // The title reads "Master" for the master dial and otherwise shows the controller's
            // name.
            var title = iHandlers.HandlerOhJ.CreateButton(iIsMaster ? "Master" : iVolumeController.Name);
            title.WithClass("volumedial-title common-text ");

            iContainer.Add(title);

            var volumeDownBtn = iHandlers.HandlerOhJ.CreateHoldButton(
                                    "-",
                                    new JHoldButtonOptions
                                        {
                                            Delay = 500,
                                            HoldDelay = 200
                                        }
                                ).WithClass("volumedial-volumedown common-link");
            iContainer.Add(volumeDownBtn);

            var volumeUpBtn = iHandlers.HandlerOhJ.CreateHoldButton(
                                  "+",
                                  new JHoldButtonOptions
                                      {
                                          Delay = 500,
                                          HoldDelay = 200
                                      }
                              ).WithClass("volumedial-volumeup common-link");
            iContainer.Add(volumeUpBtn);

            iVolumeLabel.Vclick += (s, e) =>
                {
                    iVolumeController.SetMute(!iCurrentlyMuted);
                };

            // The dial angle is moved only while the progress is above zero, so the handle stops
            // at the bottom end. iProgress.Value is still the value from the last binding update,
            // not from the decrement just sent.
            volumeDownBtn.Change += (s, e) =>
                {
                    iVolumeController.VolumeDec();
                    if (iProgress.Value > 0)
                    {
                        dial.DecrementAngle(10);
                    }
                };

            // This mirrors the decrement handler, with the handle stopping once progress reaches
            // 100.
            volumeUpBtn.Change += (s, e) =>
                {
                    iVolumeController.VolumeInc();
                    if (iProgress.Value < 100)
                    {
                        dial.IncrementAngle(10);
                    }
                };

            volumeDownBtn.Vmousedown += (s, e) => iProgress.AddClass("handlepressed");
            volumeDownBtn.Vmouseup += (s, e) => iProgress.RemoveClass("handlepressed");

            volumeUpBtn.Vmousedown += (s, e) => iProgress.AddClass("handlepressed");
            volumeUpBtn.Vmouseup += (s, e) => iProgress.RemoveClass("handlepressed");

            dial.ClockWiseRotate += (s, e) => iVolumeController.VolumeInc();
            dial.AntiClockWiseRotate += (s, e) => iVolumeController.VolumeDec();
            // While the dial handle is being dragged, the plus and minus buttons are hidden.
            // HandleEnd shows them again.
            dial.HandleStart += (s, e) =>
            {
                iProgress.AddClass("handlepressed");
                volumeDownBtn.AddClass("volumedial-hide");
                volumeUpBtn.AddClass("volumedial-hide");
            };
            dial.HandleEnd += (s, e) =>
            {
                iProgress.RemoveClass("handlepressed");
                volumeDownBtn.RemoveClass("volumedial-hide");
                volumeUpBtn.RemoveClass("volumedial-hide");
            };
        }

        private void SetMute(bool aMuted)
        {
            if (aMuted)
            {
                iContainer.AddClass("widget-volume-disabled");
                iVolumeLabel.AddClass("common-text-disabled");
            }
            else
            {
                iContainer.RemoveClass("widget-volume-disabled");
                iVolumeLabel.RemoveClass("common-text-disabled");
            }
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        /// <summary>
        /// The bindings are released before the container is disposed, so controller updates stop
        /// reaching these controls first.
        /// </summary>
        public void Dispose()
        {
            UnbindControls();
            iContainer.Dispose();
        }

        /// <summary>
        /// Any existing bindings are disposed first so that a rebind does not leave old callbacks
        /// attached. In the constructor all three are still null.
        /// </summary>
        private void BindControls()
        {
            if (iVolumeLimitBinding != null)
            {
                iVolumeLimitBinding.Dispose();
                iVolumeLimitBinding = null;
            }

            if (iVolumeBinding != null)
            {
                iVolumeBinding.Dispose();
                iVolumeBinding = null;
            }

            if (iMuteBinding != null)
            {
                iMuteBinding.Dispose();
                iMuteBinding = null;
            }

            // Each limit change disposes the volume binding and creates a new one that captures
            // the new limit. For example, volume 30 with limit 60 gives a progress of 50, and
            // volume 45 with limit 100 gives 45. The fraction is cut off toward zero by the int
            // cast.
            iVolumeLimitBinding = new Binding<uint>(iVolumeController.VolumeLimit, limit =>
            {
                if (iVolumeBinding != null)
                {
                    iVolumeBinding.Dispose();
                    iVolumeBinding = null;
                }

                iVolumeBinding = new Binding<uint>(iVolumeController.Volume, volume =>
                    {
                        iVolumeLabel.Text = volume.ToString();
                        iProgress.Value = (int)(((float)volume/(float)limit)*100);
                    });
            });

            // The mute state is saved for the label's toggle and also drives the disabled styling.
            iMuteBinding = new Binding<bool>(iVolumeController.Mute, isMuted =>
            {
                iCurrentlyMuted = isMuted;
                SetMute(isMuted);
            });
        }

        /// <summary>
        /// Each binding is disposed and set to null, so a repeated call finds nothing left to
        /// dispose.
        /// </summary>
        private void UnbindControls()
        {
            if (iVolumeLimitBinding != null)
            {
                iVolumeLimitBinding.Dispose();
                iVolumeLimitBinding = null;
            }

            if (iVolumeBinding != null)
            {
                iVolumeBinding.Dispose();
                iVolumeBinding = null;
            }

            if (iMuteBinding != null)
            {
                iMuteBinding.Dispose();
                iMuteBinding = null;
            }
        }
    }
}

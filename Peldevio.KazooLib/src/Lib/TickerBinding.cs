/*
 * Turns a slider into a seek bar for the current room. An inner ProgressBinding, given the same
 * slider and never hiding it for a zero duration, moves the slider with playback, and this class
 * adds seeking on top. The slider is read-only unless source control is present and the controller
 * reports it can seek. While dragging, the slider's label shows the time under the thumb, and
 * releasing after real movement seeks to that value. SetRoom and Dispose forward to the inner
 * binding before the base class.
 */
using System;

using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.Widget.Nodes.Dlna;

namespace Peldevio.KazooLib.Lib
{
    public class TickerBinding : ControlBinding
    {
        private readonly ISlider iSlider;
        private readonly ProgressBinding iProgressBinding;
        private Binding<bool> iSourceControlBinding = null;
        private Binding<string> iTransportStateBinding = null;
        private Binding<bool> iCanSeekBinding = null;
        /// <summary>
        /// Set by Dragging and cleared by DragStart and UnBind, so DragEnd seeks only when the
        /// thumb actually moved after the press.
        /// </summary>
        private bool iHasDragged;

        public TickerBinding(ISlider aSlider)
        {
            iSlider = aSlider;
            iProgressBinding = new ProgressBinding(aSlider, false);
            iHasDragged = false;
        }

        protected override void Bind(IRoomController aCurrentRoom)
        {
            iSlider.DragStart += DragStart;
            iSlider.Dragging += Dragging;
            iSlider.DragEnd += DragEnd;

            iSourceControlBinding = new Binding<bool>(aCurrentRoom.Controller.HasSourceControl, hasSourceControl =>
            {
                if (iTransportStateBinding != null)
                {
                    iTransportStateBinding.Dispose();
                    iTransportStateBinding = null;
                }

                if (iCanSeekBinding != null)
                {
                    iCanSeekBinding.Dispose();
                    iCanSeekBinding = null;
                }

                if (hasSourceControl)
                {
                    // Each transport-state report rebuilds the CanSeek watch, so seekability is
                    // re-read after every state change.
                    iTransportStateBinding = new Binding<string>(aCurrentRoom.Controller.TransportState, transportState =>
                    {
                        if (iCanSeekBinding != null)
                        {
                            iCanSeekBinding.Dispose();
                            iCanSeekBinding = null;
                        }

                        iCanSeekBinding = new Binding<bool>(aCurrentRoom.Controller.CanSeek, canSeek =>
                        {
                            iSlider.SetReadonly(!canSeek);
                        });
                    });
                }
                else
                {
                    iSlider.SetReadonly(true);
                }
            });
        }

        protected override void UnBind()
        {
            iHasDragged = false;
            iSlider.DragStart -= DragStart;
            iSlider.Dragging -= Dragging;
            iSlider.DragEnd -= DragEnd;
            iSlider.SetReadonly(true);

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

            if (iCanSeekBinding != null)
            {
                iCanSeekBinding.Dispose();
                iCanSeekBinding = null;
            }
        }

        /// <summary>
        /// The label is refreshed from the slider value, which the inner ProgressBinding keeps in
        /// seconds.
        /// </summary>
        private void DragStart(object sender, EventArgs args)
        {
            iHasDragged = false;
            iSlider.SetLabel(Helper.SecondsToTime(iSlider.Value));
        }

        private void Dragging(object sender, EventArgs args)
        {
            iHasDragged = true;
            iSlider.SetLabel(Helper.SecondsToTime(iSlider.Value));
        }

        /// <summary>
        /// A press and release without movement sends nothing, so tapping the slider does not seek
        /// to its current position.
        /// </summary>
        private void DragEnd(object sender, EventArgs args)
        {
            if (iHasDragged)
            {
                // The slider value is taken as seconds, matching how ProgressBinding fills it.
                iCurrentRoom.Controller.Seek((uint)iSlider.Value);
            }
        }

        /// <summary>
        /// The inner ProgressBinding is handed the room first, so both bindings follow the same
        /// room.
        /// </summary>
        public override void SetRoom(IRoomController aCurrentRoom)
        {
            iProgressBinding.SetRoom(aCurrentRoom);
            base.SetRoom(aCurrentRoom);
        }

        public override void Dispose()
        {
            iProgressBinding.Dispose();
            base.Dispose();
        }
    }
}

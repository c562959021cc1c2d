/*
 * Drives a shuffle button and a repeat button from the current room's controller state, and sends
 * shuffle and repeat changes back when the buttons are clicked. Bind nests watches three levels
 * deep: source control gates the play-mode watch, and play mode gates the shuffle and repeat
 * watches. Each outer callback disposes the watch it owns before creating a new one, so each field
 * holds at most one live watch. The shuffle and repeat callbacks cache the last reported values,
 * and the click handlers toggle from that cache through the inherited iCurrentRoom. UnBind
 * releases every watch and leaves both buttons disabled and hidden.
 */
using System;

using CyreTro.Os.App;
using CyreTro.Org;
using CyreTro.Widget.Nodes.Dlna;

namespace Peldevio.KazooLib.Lib
{
    /// <summary>
    /// Binding for bringing all common playmode controls together
    /// </summary>
    public class PlayModeBinding : ControlBinding
    {
        private readonly JButton iRepeatButton;
        private readonly JButton iShuffleButton;
        private Binding<bool> iSourceControlBinding = null;
        private Binding<bool> iHasPlayModeBinding = null;
        private Binding<bool> iIsShuffleBinding = null;
        private Binding<bool> iIsRepeatBinding = null;
        /// <summary>
        /// Last shuffle state reported by the controller; ShuffleClick sends its negation, so a
        /// click before any report sends true.
        /// </summary>
        private bool iIsShuffle;
        /// <summary>
        /// Last repeat state reported by the controller, used the same way by RepeatClick.
        /// </summary>
        private bool iIsRepeat;

        public PlayModeBinding(JButton aRepeatButton, JButton aShuffleButton)
        {
            iRepeatButton = aRepeatButton;
            iShuffleButton = aShuffleButton;
        }

        protected override void Bind(IRoomController aCurrentRoom)
        {
            // Handlers are attached on every Bind and removed in UnBind, so Bind and UnBind must
            // alternate or a click would be handled twice.
            iShuffleButton.Vclick += ShuffleClick;
            iRepeatButton.Vclick += RepeatClick;

            iSourceControlBinding = new Binding<bool>(aCurrentRoom.Controller.HasSourceControl, hasSourceControl =>
            {
                // A new source-control value replaces the play-mode watch instead of adding a
                // second one.
                if (iHasPlayModeBinding != null)
                {
                    iHasPlayModeBinding.Dispose();
                    iHasPlayModeBinding = null;
                }

                if (hasSourceControl)
                {
                    iShuffleButton.Disabled = false;
                    iRepeatButton.Disabled = false;

                    iShuffleButton.Visible = true;
                    iRepeatButton.Visible = true;

                    // Play mode is only watched once source control is available, so both flags
                    // must be true for the buttons to show.
                    iHasPlayModeBinding = new Binding<bool>(aCurrentRoom.Controller.HasPlayMode, hasPlayMode =>
                    {
                        // Each play-mode report rebuilds the shuffle and repeat watches, disposing
                        // the old ones first.
                        if (iIsShuffleBinding != null)
                        {
                            iIsShuffleBinding.Dispose();
                            iIsShuffleBinding = null;
                        }

                        if (iIsRepeatBinding != null)
                        {
                            iIsRepeatBinding.Dispose();
                            iIsRepeatBinding = null;
                        }

                        if (hasPlayMode)
                        {
                            iShuffleButton.Disabled = false;
                            iRepeatButton.Disabled = false;
                            
                            iShuffleButton.Visible = true;
                            iRepeatButton.Visible = true;

                            iIsShuffleBinding = new Binding<bool>(aCurrentRoom.Controller.Shuffle, isShuffle =>
                            {
                                iIsShuffle = isShuffle;
                                // The "common-text-active" class marks the button as on, and is
                                // added or removed to match the reported value.
                                if (isShuffle)
                                {
                                    iShuffleButton.AddClass("common-text-active");
                                }
                                else
                                {
                                    iShuffleButton.RemoveClass("common-text-active");
                                }
                            });

                            iIsRepeatBinding = new Binding<bool>(aCurrentRoom.Controller.Repeat, isRepeat =>
                            {
                                iIsRepeat = isRepeat;
                                if (isRepeat)
                                {
                                    iRepeatButton.AddClass("common-text-active");
                                }
                                else
                                {
                                    iRepeatButton.RemoveClass("common-text-active");
                                }
                            });
                        }
                        else
                        {
                            // Without play mode both buttons are disabled and hidden, and the
                            // cached flags keep their last values.
                            iShuffleButton.Disabled = true;
                            iRepeatButton.Disabled = true;

                            iShuffleButton.Visible = false;
                            iRepeatButton.Visible = false;
                        }
                    });
                }
                else
                {
                    iShuffleButton.Disabled = true;
                    iRepeatButton.Disabled = true;

                    iShuffleButton.Visible = false;
                    iRepeatButton.Visible = false;
                }
            });
        }

        protected override void UnBind()
        {
            iShuffleButton.Vclick -= ShuffleClick;
            iRepeatButton.Vclick -= RepeatClick;

            if (iSourceControlBinding != null)
            {
                iSourceControlBinding.Dispose();
                iSourceControlBinding = null;
            }

            if (iHasPlayModeBinding != null)
            {
                iHasPlayModeBinding.Dispose();
                iHasPlayModeBinding = null;
            }

            if (iIsShuffleBinding != null)
            {
                iIsShuffleBinding.Dispose();
                iIsShuffleBinding = null;
            }

            if (iIsRepeatBinding != null)
            {
                iIsRepeatBinding.Dispose();
                iIsRepeatBinding = null;
            }

            // UnBind ends with the buttons in the same disabled, hidden state as when source
            // control is lost.
            iShuffleButton.Disabled = true;
            iRepeatButton.Disabled = true;
            iShuffleButton.Visible = false;
            iRepeatButton.Visible = false;
        }

        /// <summary>
        /// Ignores clicks while the button is disabled, then asks the controller for the opposite
        /// of the cached shuffle state. The button's look changes only when the controller reports
        /// the new value back through iIsShuffleBinding.
        /// </summary>
        private void ShuffleClick(object sender, EventArgs args)
        {
            if (!iShuffleButton.Disabled)
            {
                iCurrentRoom.Controller.SetShuffle(!iIsShuffle);
            }
        }

        /// <summary>
        /// Same pattern as ShuffleClick, toggling the cached repeat state.
        /// </summary>
        private void RepeatClick(object sender, EventArgs args)
        {
            if (!iRepeatButton.Disabled)
            {
                iCurrentRoom.Controller.SetRepeat(!iIsRepeat);
            }
        }
    }
}

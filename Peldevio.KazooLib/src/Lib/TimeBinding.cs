/*
 * Shows the current room's elapsed time and duration in two labels; either label may be null and
 * is then skipped. A HasTime watch shows or hides both labels and rebuilds the seconds and
 * duration watches, which write formatted times into the labels. UnBind releases the watches and
 * clears the label text without changing visibility.
 */
using CyreTro.Os.App;
using CyreTro.Widget.Nodes.Dlna;

namespace Peldevio.KazooLib.Lib
{
    public class TimeBinding : ControlBinding
    {
        private readonly ILabelControl iSecondsLabel;
        private readonly ILabelControl iDurationLabel;
        private Binding<bool> iHasTimeBinding = null;
        private Binding<uint> iSecondsBinding = null;
        private Binding<uint> iDurationBinding = null;

        public TimeBinding(ILabelControl aSecondsLabel, ILabelControl aDurationLabel)
        {
            iSecondsLabel = aSecondsLabel;
            iDurationLabel = aDurationLabel;
        }

        protected override void Bind(IRoomController aCurrentRoom)
        {
            iHasTimeBinding = new Binding<bool>(aCurrentRoom.Time.HasTime, hasTime =>
            {
                if (iSecondsBinding != null)
                {
                    iSecondsBinding.Dispose();
                    iSecondsBinding = null;
                }

                if (iDurationBinding != null)
                {
                    iDurationBinding.Dispose();
                    iDurationBinding = null;
                }

                if (iSecondsLabel != null)
                {
                    // Both labels follow HasTime. When it is false the inner watches have already
                    // been disposed above and are not recreated.
                    iSecondsLabel.Visible = hasTime;
                }

                if (iDurationLabel != null)
                {
                    iDurationLabel.Visible = hasTime;
                }

                if (hasTime)
                {
                    if (iSecondsLabel != null)
                    {
                        iSecondsBinding = new Binding<uint>(aCurrentRoom.Time.Seconds, seconds =>
                        {
                            iSecondsLabel.Text = Helper.FormatTime(seconds);
                        });
                    }
                    
                    if (iDurationLabel != null)
                    {
                        iDurationBinding = new Binding<uint>(aCurrentRoom.Time.Duration, seconds =>
                        {
                            // A zero duration hides only the duration label, even though HasTime
                            // is true; its text is still updated.
                            iDurationLabel.Visible = seconds != 0;
                            iDurationLabel.Text = Helper.FormatTime(seconds);
                        });
                    }
                }
            });
        }

        protected override void UnBind()
        {
            if (iHasTimeBinding != null)
            {
                iHasTimeBinding.Dispose();
                iHasTimeBinding = null;
            }

            if (iSecondsBinding != null)
            {
                iSecondsBinding.Dispose();
                iSecondsBinding = null;
            }

            if (iDurationBinding != null)
            {
                iDurationBinding.Dispose();
                iDurationBinding = null;
            }

            if (iSecondsLabel != null)
            {
                iSecondsLabel.Text = string.Empty;
            }

            if (iDurationLabel != null)
            {
                iDurationLabel.Text = string.Empty;
            }
        }
    }
}

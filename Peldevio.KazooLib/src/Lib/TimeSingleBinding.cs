/*
 * Shows the current room's elapsed time and duration in one label. A HasTime watch shows or hides
 * the label and rebuilds two inner watches. Each inner watch caches its formatted text and calls
 * RefreshLabel to combine the two. UnBind releases the watches and clears the cached texts without
 * touching the label.
 */
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Lib
{
    public class TimeSingleBinding : ControlBinding
    {
        private readonly ILabelControl iLabel;
        private Binding<bool> iHasTimeBinding = null;
        private Binding<uint> iSecondsBinding = null;
        private Binding<uint> iDurationBinding = null;

        /// <summary>
        /// Both texts are cached because either watch can fire alone while RefreshLabel needs both.
        /// </summary>
        private string iSecondsText;
        private string iDurationText;

        public TimeSingleBinding(ILabelControl aLabel)
        {
            iLabel = aLabel;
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

                if (iLabel != null)
                {
                    iLabel.Visible = hasTime;
                }

                if (hasTime)
                {
                    if (iLabel != null)
                    {
                        iSecondsBinding = new Binding<uint>(aCurrentRoom.Time.Seconds, seconds =>
                        {
                            iSecondsText = Helper.FormatTime(seconds);
                            RefreshLabel();
                        });

                        iDurationBinding = new Binding<uint>(aCurrentRoom.Time.Duration, seconds =>
                        {
                            // A zero duration is stored as empty text, which RefreshLabel treats
                            // as no duration.
                            if (seconds != 0)
                            {
                                iDurationText = Helper.FormatTime(seconds);
                            }
                            else
                            {
                                iDurationText = string.Empty;
                            }
                            RefreshLabel();
                        });
                    }
                }
            });
        }

        /// <summary>
        /// With no duration the label shows the elapsed text alone; otherwise elapsed text A and
        /// duration text B give "A / B". It is only called from watches created while iLabel is not
        /// null.
        /// </summary>
        private void RefreshLabel()
        {
            if (string.IsNullOrEmpty(iDurationText))
            {
                iLabel.Text = iSecondsText;
            }
            else
            {
                iLabel.Text = string.Format("{0} / {1}", iSecondsText, iDurationText);
            }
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

            iSecondsText = string.Empty;
            iDurationText = string.Empty;
        }
    }
}

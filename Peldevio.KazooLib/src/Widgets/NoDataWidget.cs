/*
 * Shows a full-size placeholder panel that holds an optional spinner and an optional HTML message
 * label. The label is created lazily, so text can also be supplied later through NoDataText.
 */
using CyreTro.Os.App;

namespace Peldevio.KazooLib.Widgets
{
    public class NoDataWidget : IControl
    {
        private readonly TabHandlers iHandlers;
        private readonly IContainerControl iContainer;
        private string iNoDataText;
        private ILabelControl iNoDataLabel;

        public NoDataWidget(TabHandlers aHandlers, string aNoDataText)
            : this(aHandlers, aNoDataText, string.Empty, false)
        {
        }

        public NoDataWidget(TabHandlers aHandlers, string aNoDataText, string aCssText)
            : this(aHandlers, aNoDataText, aCssText, false)
        {
        }

        /// <summary>
        /// aCssText is appended to the fixed class list. The shorter constructors pass an empty
        /// string and no spinner.
        /// </summary>
        public NoDataWidget(TabHandlers aHandlers, string aNoDataText, string aCssText, bool aHasSpinner)
        {
            iHandlers = aHandlers;
            iNoDataText = aNoDataText;

            iContainer =
                iHandlers.Handler.CreateContainer().WithClass(
                    string.Format("nodata-widget common-text full-height full-width common-background {0}", aCssText));

            if (aHasSpinner)
            {
                SpinnerWidget spinner = new SpinnerWidget(aHandlers, "spinner-lg", true);
                iContainer.Add(spinner);
            }

            // Null or empty text creates no label here; the NoDataText setter creates the label on
            // its first assignment.
            if (!string.IsNullOrEmpty(iNoDataText))
            {
                iNoDataLabel = iHandlers.HandlerOhJ.CreateHtmlLabel(iNoDataText);
                iContainer.Add(iNoDataLabel);
            }
        }

        public string NoDataText
        {
            set
            {
                iNoDataText = value;
                // Once the label exists it is reused and only its text changes, so repeated
                // assignments never add a second label.
                if (iNoDataLabel == null)
                {
                    iNoDataLabel = iHandlers.HandlerOhJ.CreateHtmlLabel(iNoDataText);
                    iContainer.Add(iNoDataLabel);
                }
                else
                {
                    iNoDataLabel.Text = iNoDataText;
                }
            }
        }

        public IContainerControl Container
        {
            get { return iContainer; }
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        public void Dispose()
        {
            iContainer.Dispose();
        }
    }
}

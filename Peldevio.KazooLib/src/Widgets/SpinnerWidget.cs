/*
 * Wraps a rotating spinner image built from img/spinner.png, with a size class chosen by the
 * caller. Visibility, id and disposal pass straight through to that image control.
 */
#region Using Directives

using System;

using CyreTro.Os.App;

#endregion

namespace Peldevio.KazooLib.Widgets
{
    public class SpinnerWidget : IControl, IDisposable
    {
        private IImageControl iSpinner;

        public SpinnerWidget(TabHandlers aHandlers, string spinnerSizeCssClass, bool pageSpinner)
        {
            // With pageSpinner set, the extra spinner-page class is added. For example,
            // ("spinner-md", false) yields the classes spinner, iconrotate and spinner-md.
            iSpinner = aHandlers.Handler.CreateImage("img/spinner.png").WithClass(string.Format("spinner iconrotate {0} {1}", spinnerSizeCssClass, pageSpinner ? " spinner-page" : ""));
        }
        
        public bool Visible
        {
            get
            {
                return iSpinner.Visible;
            }

            set
            {
                iSpinner.Visible = value;
            }
        }

        public string Id
        {
            get { return iSpinner.Id; }
        }

        public void Dispose()
        {
            iSpinner.Dispose();
        }

        public IImageControl Container
        {
            get { return iSpinner; }
        }
    }
}

/*
 * Builds a form control group that holds one button and can show a loading spinner beside it.
 * ShowSpinner and HideSpinner add and remove that spinner as a child of the shared container.
 * Whether the spinner field is null is the only record of whether a spinner is shown.
 */
#region Using Directives

using System;

using Peldevio.KazooLib.Lib;

using CyreTro.Os.App;
using CyreTro.Org;

#endregion

namespace Peldevio.KazooLib.Widgets.Form
{
    public class FormButtonWidget : IControl, IDisposable
    {
        private TabHandlers iHandlers;
        private IContainerControl iContainer;
        private JButton iButton;
        /// <summary>
        /// Null whenever no spinner is in the container, which makes a repeated ShowSpinner a
        /// no-op.
        /// </summary>
        private SpinnerWidget iSpinner;

        public FormButtonWidget(TabHandlers aHandlers, string aHeader)
        {
            iHandlers = aHandlers;

            iContainer = aHandlers.Handler.CreateContainer().WithClass("control-group form-button");
            iButton = aHandlers.HandlerOhJ.CreateButton(aHeader).WithClass("common-fixed-element common-link common-border text-center no-shadow");
            iContainer.Add(iButton);
        }

        public void ShowSpinner()
        {
            if (iSpinner == null)
            {
                iSpinner = new SpinnerWidget(iHandlers, "spinner-md", false);
                iContainer.Add(iSpinner);
            }
        }

        public void HideSpinner()
        {
            if (iSpinner != null)
            {
                Helper.FindAndRemoveChild(iContainer, iSpinner);
                // Cleared so that the next ShowSpinner builds and adds a fresh spinner rather than
                // reusing the removed one.
                iSpinner = null;
            }
        }

        public JButton Button
        {
            get
            {
                return iButton;
            }
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        public void Dispose()
        {
            (iContainer as IDisposable).Dispose();
            iContainer = null;
        }
    }
}

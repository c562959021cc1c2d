/*
 * Builds one labelled dropdown row for a form: an outer "control-group" container holds a header
 * label and an inner "controls" container, and the dropdown sits inside that inner container. The
 * caller's dropdown options are adjusted for caret direction before the dropdown is created. The
 * Refresh overloads replace the items, and optionally the selection, only while the widget is not
 * disposed. Dispose releases the dispose handler before the container, so any Refresh after that
 * point does nothing.
 */
using System.Collections.Generic;
using CyreTro.Os.App;
using CyreTro.Org;


namespace Peldevio.KazooLib.Widgets.Form
{
    public class FormDropdownWidget : IControl
    {
        public FormDropdownWidget(TabHandlers aHandlers, string aHeader, JDropdownOptions aDropdownOptions, bool aUpDirection)
        {
            iDisposeHandler = new DisposeHandler();

            // The caller's options object is changed in place, and these settings must be set
            // before CreateDropdown reads them.
            aDropdownOptions.UseNativeScrollerOnDesktop = true;
            // Only the up case sets Direction; otherwise Direction keeps whatever value the caller
            // put in the options.
            if(aUpDirection)
            {
                aDropdownOptions.Direction = "up";
                aDropdownOptions.CaretCssClass = "icon-Arrow-Up ohjdropdown-updowncaret ";
            }
            else
            {
                aDropdownOptions.CaretCssClass = "icon-Arrow-Down ohjdropdown-updowncaret ";
            }

            // The outer container is the root of the control: Id and Dispose both go through it.
            iContainer = aHandlers.Handler.CreateContainer().WithClass("control-group common-text ");
            iContainer.Add(aHandlers.Handler.CreateLabel(aHeader).WithClass("control-header"));

            IContainerControl otherContainer = aHandlers.Handler.CreateContainer().WithClass("controls");
            // The dropdown comes from the HandlerOhJ factory, while the containers and label come
            // from Handler.
            iDropdown = aHandlers.HandlerOhJ.CreateDropdown(aDropdownOptions).WithClass("common-fixed-element no-shadow common-border");
            otherContainer.Add(iDropdown);
            iContainer.Add(otherContainer);
        }
        public JDropdown Dropdown
        {
            get { return iDropdown; }
        }

        public void Refresh(List<string> aItems)
        {
            iDisposeHandler.WhenNotDisposed(() =>
            {
                iDropdown.Items = aItems;
            });
        }

        /// <summary>
        /// Once disposed, neither the items nor the selection are applied to the released
        /// dropdown.
        /// </summary>
        public void Refresh(List<string> aItems, int aSelectedIndex)
        {
            // Items go in before the selection so that the index is applied to the new list rather
            // than the old one.
            Refresh(aItems);
            iDisposeHandler.WhenNotDisposed(() =>
            {
                iDropdown.SelectedValue = aSelectedIndex;
            });
        }

        public string Id
        {
            get { return iContainer.Id; }
        }
        /// <summary>
        /// The handler is disposed first so that later Refresh calls skip their actions instead of
        /// reaching the nulled iDropdown.
        /// </summary>
        public void Dispose()
        {
            iDisposeHandler.Dispose();
            iContainer.Dispose();
            iContainer = null;
            iDropdown = null;
        }

        private IContainerControl iContainer;
        private JDropdown iDropdown;
        private DisposeHandler iDisposeHandler;
    }
}

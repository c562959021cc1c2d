/*
 * Builds one labelled form row: an outer control-group container holding a label and a controls
 * container that holds a switch built from the given options. The switch is exposed so callers can
 * wire it up.
 */
using System;

using CyreTro.Org;

using CyreTro.Os.App;

namespace Peldevio.KazooLib.Widgets.Form
{
    public class FormSwitchWidget : IControl, IDisposable
    {
        private IContainerControl iContainer;
        private JSwitch iSwitch;

        public FormSwitchWidget(
            TabHandlers aHanders,
            string aLabel,
            JSwitchOptions aOptions)
        {
            iContainer = aHanders.Handler.CreateContainer().WithClass("control-group");
            var label = aHanders.Handler.CreateLabel(aLabel).WithClass("control-label");

            var controls = aHanders.Handler.CreateContainer().WithClass("controls");
            iSwitch = aHanders.HandlerOhJ.CreateSwitch(aOptions);

            controls.Add(iSwitch);

            iContainer.Add(label);
            iContainer.Add(controls);
        }

        public JSwitch Switch
        {
            get { return iSwitch; }
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        /// <summary>
        /// Only the outer container is disposed. Both fields are then null, so reading Id or Switch
        /// afterwards is not possible.
        /// </summary>
        public void Dispose()
        {
            iContainer.Dispose();
            iContainer = null;
            iSwitch = null;
        }
    }
}

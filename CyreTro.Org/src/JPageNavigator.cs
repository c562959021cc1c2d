/*
 * Defines a page navigator container control and its empty options type; the constructor hands the
 * base container a div element built by ControlArgs.DataElement from the module control.
 */
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JPageNavigatorOptions
    {
        public JPageNavigatorOptions()
        {
        }
    }

    /// <summary>
    /// Container decorated by the client 'ohjpagenavigator' widget.
    /// </summary>
    public class JPageNavigator : JContainerControl
    {
        internal JPageNavigator(IModuleControl aModuleControl, JPageNavigatorOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, "div", "ohj", "ohjpagenavigator"))
        {
        }
    }
}

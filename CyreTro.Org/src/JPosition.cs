/*
 * Positions one control relative to a container entirely on the browser side. The constructor
 * evaluates script that creates a $.ohj.position instance for the two element ids with the given
 * options. Later calls reach that instance through the element's 'ohj-position' data and do
 * nothing if it is absent.
 */
using CyreTro.Os.App;

namespace CyreTro.Org
{
    /// <summary>
    /// Position control - positions one control relative to another
    /// Postioning updates upon window resize events or call to Refresh()
    /// </summary>
    /// 
    public class JPositionOptions
    {
        /// <summary>
        /// Defaults to CenterScaledNoClip positioning, with no refresh on window resize.
        /// </summary>
        public JPositionOptions()
        {
            PositioningType = ePositioningType.CenterScaledNoClip;
            RefreshOnWindowResize = false;
        }

        public ePositioningType PositioningType { get; set; }
        public bool RefreshOnWindowResize { get; set; }
    }

	public class JPosition : IControl
	{
        private IModuleControl iModuleControl;
        private IControl iControl;
        private IContainerControl iContainer;

        internal JPosition(IModuleControl aModuleControl, IControl aControl, IContainerControl aContainer, JPositionOptions aOptions)
        {
            iModuleControl = aModuleControl;
            iControl = aControl;
            iContainer = aContainer;

            // The enum name is lower-cased and JSON-encoded, so CenterScaledNoClip is sent as
            // "centerscalednoclip"; the bool is written as a script literal.
            iModuleControl.Eval(
                string.Format("new $.ohj.position('#{0}', '#{1}', {{positioningtype : {2}, refreshonwindowresize: {3}}});", 
                    iControl.Id, 
                    iContainer.Id, 
                    aOptions.PositioningType.ToString().ToLowerInvariant().EncodeJsonString(), 
                    aOptions.RefreshOnWindowResize ? "true" : "false"));
        }

        public void SetPositioningType(ePositioningType aPositioningType)
        {
            iModuleControl.Eval(
                string.Format("if ($('#{0}').data('ohj-position')) {{ $('#{0}').data('ohj-position').setPositioningType({1}); }};",
                    iControl.Id, aPositioningType.ToString().ToLowerInvariant().EncodeJsonString()));
        }

        public void Refresh()
        {
            iModuleControl.Eval(
                string.Format("if ($('#{0}').data('ohj-position')) {{ $('#{0}').data('ohj-position').refresh(); }};",
                    iControl.Id));
        }

        #region IControl Members

        /// <summary>
        /// Returns the module control's id, not the id of the positioned control.
        /// </summary>
        public string Id { get { return iModuleControl.Id; } }

        /// <summary>
        /// Destroys only the script-side positioning instance; both controls stay in place.
        /// </summary>
        public void Dispose()
        {
            iModuleControl.Eval(
                string.Format("if ($('#{0}').data('ohj-position')) {{ $('#{0}').data('ohj-position').destroy(); }};", iControl.Id));
        }
        #endregion
    }

}

using CyreTro.Os.App;

namespace CyreTro.Org 
{
    /// <summary>
    /// The options used to configure a <see cref="CyreTro.Org.JAccordion"/>
    /// </summary>
    public class JAccordionOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CyreTro.Org.JAccordion"/> class.
        /// </summary>
        public JAccordionOptions ()
        {
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether the accordion is expanded.
        /// </summary>
        /// <value>
        /// <c>true</c> if expanded; otherwise, <c>false</c>.
        /// </value>
        public bool Expanded {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the height to use when the accordion is expaned
        /// </summary>
        /// <value>
        /// The expanded height.
        /// </value>
        public string ExpandedHeight {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the height to use when the accordion is collapsed
        /// </summary>
        /// <value>
        /// The collapsed height.
        /// </value>
        public string CollapsedHeight {
            get;
            set;
        }
    }


    /// <summary>
    /// An accordion container control.
    /// </summary>
    public class JAccordion:
        JContainerControl, IAccordion
    {
        /// <summary>
        /// The heights are strings passed to the browser "height" action as given, without any
        /// checks.
        /// </summary>
        public JAccordion (IModuleControl aModuleControl, JModuleTabHandler aJModuleTabHandler, JAccordionOptions aOptions):
            base(ControlArgs.DataElement(aModuleControl, "div", "ohj", "ohjaccordion"))
        {
            Expanded = aOptions.Expanded;
            ExpandedHeight = aOptions.ExpandedHeight;            
            CollapsedHeight = aOptions.CollapsedHeight;
            
            // Applies the height that matches the initial state straight away.
            DoAction("height",Expanded?ExpandedHeight:CollapsedHeight);            
        }
        
        /// <summary>
        /// Gets a value indicating whether this <see cref="CyreTro.Org.JAccordion"/> is expanded.
        /// </summary>
        /// <value>
        /// <c>true</c> if expanded; otherwise, <c>false</c>.
        /// </value>
        public bool Expanded
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Gets the height when the accordion is expanded
        /// </summary>
        /// <value>
        /// The height of the expanded.
        /// </value>
        public string ExpandedHeight
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Gets the height when the accordion is collapsed
        /// </summary>
        /// <value>
        /// The height of the collapsed.
        /// </value>
        public string CollapsedHeight
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Toggle this instance, it uses the value passed in the options 
        /// for height.
        /// </summary>
        public void Toggle(){
            // Flips the state using the stored height for the state being entered.
            Toggle(!Expanded);
        }
        
        /// <summary>
        /// Toggle the specified aHeight.
        /// </summary>
        public void Toggle(string aHeight){
            // Flips the state and records aHeight as the stored height for the state being
            // entered, so later calls to Toggle() reuse it.
            Toggle(!Expanded, aHeight);
        }
        
        /// <summary>
        /// Toggle with the specified aExpanded.
        /// </summary>
        /// <param name='aExpanded'>
        /// A expanded.
        /// </param>
        public bool Toggle(bool aExpanded){
            return Toggle(aExpanded, aExpanded?ExpandedHeight:CollapsedHeight);
        }
        
        /// <summary>
        /// Toggle the accordion changing the height and expanded method.
        /// </summary>
        /// <param name='aExpanded'>
        /// If set to <c>true</c> a expanded.
        /// </param>
        /// <param name='aHeight'>
        /// A height.
        /// </param>
        public bool Toggle(bool aExpanded, string aHeight){
            // Does nothing when already in the requested state. In that case neither the height
            // nor the stored heights change.
            if (Expanded != aExpanded)
            {
                DoAction("height",aHeight);                
                Expanded = aExpanded;
                if (aExpanded)
                {
                    // The last height used for a state replaces the one given in the options.
                    ExpandedHeight = aHeight;
                }
                else
                {
                    CollapsedHeight = aHeight;
                }
            }            
            return false;
        }
        
        
    }
}

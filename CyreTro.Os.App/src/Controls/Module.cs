namespace CyreTro.Os.App
{
    /// <summary>
    /// Base of a control module: its id names its resource folder in URLs, Initialise registers
    /// its browser files and CreateControl gives each new control its link to a tab.
    /// </summary>
    public abstract class Module : IXappFormsModule
    {
        private readonly string iId;
        private XappFormsControlHandler iControlHandler;

        protected Module(string aId)
        {
            iId = aId;
        }

        public string Id
        {
            get { return iId; }
        }

        public abstract IXappResource GetResource(ILri aLri);

        protected abstract void Initialise(IXappFormsHtmlHandler aHandler);

        /// <summary>
        /// Must be called once before the module creates any control.
        /// </summary>
        public void Initialise(XappFormsHtmlHandler aHtml, XappFormsControlHandler aControl)
        {
            iControlHandler = aControl;
            Initialise((IXappFormsHtmlHandler)aHtml);
        }

        protected IModuleControl CreateControl(IXappFormsTabHandler aTab)
        {
            return iControlHandler.CreateControl(aTab);
        }
    }
}

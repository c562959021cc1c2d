using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A set of controls with the browser files they need.
    /// </summary>
    public interface IXappFormsModule
    {
        IXappResource GetResource(ILri aLri);
    }

    /// <summary>
    /// Takes the paths, relative to the module's resource root, of the files the page must load.
    /// </summary>
    public interface IXappFormsHtmlHandler
    {
        void AddStyleSheet(string aPath);
        void AddBodyScript(string aPath);
    }

    /// <summary>
    /// Collects a module's stylesheets and body scripts in the order the module adds them.
    /// </summary>
    public class XappFormsHtmlHandler : IXappFormsHtmlHandler
    {
        private readonly Module iModule;
        private readonly List<string> iStyleSheets;
        private readonly List<string> iBodyScripts;

        public XappFormsHtmlHandler(Module aModule)
        {
            iModule = aModule;
            iStyleSheets = new List<string>();
            iBodyScripts = new List<string>();
        }

        public string ModuleId
        {
            get { return iModule.Id; }
        }

        public IEnumerable<string> StyleSheets
        {
            get { return iStyleSheets; }
        }

        public IEnumerable<string> BodyScripts
        {
            get { return iBodyScripts; }
        }

        public void AddStyleSheet(string aPath)
        {
            iStyleSheets.Add(aPath);
        }

        public void AddBodyScript(string aPath)
        {
            iBodyScripts.Add(aPath);
        }
    }

    /// <summary>
    /// Creates the module's controls on a tab.
    /// </summary>
    public class XappFormsControlHandler
    {
        public XappFormsControlHandler(Module aModule)
        {
        }

        public IModuleControl CreateControl(IXappFormsTabHandler aTab)
        {
            return ((XappFormsTabHandler)aTab).CreateModuleControl();
        }
    }
}

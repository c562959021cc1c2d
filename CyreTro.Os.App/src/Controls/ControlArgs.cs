using System;
using System.Text;

namespace CyreTro.Os.App
{
    /// <summary>
    /// How the browser creates a control's element: a script expression that yields the element
    /// as a jQuery object carrying the control's id.
    /// </summary>
    public class ControlArgs
    {
        private readonly IModuleControl iModuleControl;
        private readonly string iExpression;

        private ControlArgs(IModuleControl aModuleControl, string aExpression)
        {
            iModuleControl = aModuleControl;
            iExpression = aExpression;
        }

        internal IModuleControl ModuleControl
        {
            get { return iModuleControl; }
        }

        internal string Expression
        {
            get { return iExpression; }
        }

        public static ControlArgs TrivialElement(IModuleControl aControl, string aTag)
        {
            return ElementWithAttributes(aControl, aTag);
        }

        /// <summary>
        /// aData holds name/value pairs that become data-NAME="VALUE" attributes.
        /// </summary>
        public static ControlArgs DataElement(IModuleControl aControl, string aTag, params string[] aData)
        {
            return Element(aControl, aTag, "data-", aData);
        }

        public static ControlArgs ElementWithAttributes(IModuleControl aControl, string aTag, params string[] aAttributes)
        {
            return Element(aControl, aTag, string.Empty, aAttributes);
        }

        /// <summary>
        /// The fragment must give its outer element the control's id.
        /// </summary>
        public static ControlArgs HtmlFragment(IModuleControl aControl, string aFormat, params object[] aArgs)
        {
            return new ControlArgs(aControl, "$(" + string.Format(aFormat, aArgs).EncodeJsonString() + ")");
        }

        public static ControlArgs JavascriptExpression(IModuleControl aControl, string aExpression)
        {
            return new ControlArgs(aControl, aExpression);
        }

        /// <summary>
        /// Attributes are set in the order given, so a repeated name takes its last value; a null
        /// value leaves the attribute out.
        /// </summary>
        private static ControlArgs Element(IModuleControl aControl, string aTag, string aPrefix, string[] aPairs)
        {
            var expression = new StringBuilder();
            expression.AppendFormat("$(document.createElement({0})).attr('id',{1})", aTag.EncodeJsonString(), aControl.Id.EncodeJsonString());
            for (int i = 0; i + 1 < aPairs.Length; i += 2)
            {
                if (aPairs[i + 1] != null)
                {
                    expression.AppendFormat(".attr({0},{1})", (aPrefix + aPairs[i]).EncodeJsonString(), aPairs[i + 1].EncodeJsonString());
                }
            }
            return new ControlArgs(aControl, expression.ToString());
        }
    }
}

using CyreTro.Os.App;

namespace CyreTro.Org
{
    /// <summary>
    /// An icon of the icon font: an i element with the icon's class, e.g. "icon-Fast-Forward".
    /// </summary>
    public class JIcon : Control
    {
        internal JIcon(IModuleControl aModuleControl, string aIcon)
            : base(ControlArgs.ElementWithAttributes(aModuleControl, "i", "class", aIcon))
        {
        }
    }
}

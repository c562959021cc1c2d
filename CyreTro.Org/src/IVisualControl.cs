/*
 * A control whose updates can be bracketed and which evaluates JavaScript strings.
 */
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public interface IVisualControl : IControl
    {
        void BeginUpdate();
        void EndUpdate();
        void ControlEval(string aJavascript);
    }
}

/*
 * Renders a placeholder volume dial for a room that has no volume control. It is a container that
 * always carries the disabled class and holds a circular progress indicator and a title label. The
 * constructor stores its flags and builds every control at once, and nothing changes afterwards
 * apart from disposal.
 */
#region Using Directives

using System;

using CyreTro.Os.App;
using CyreTro.Org;

#endregion

namespace Peldevio.KazooLib.Widgets
{
    public class NoVolumeDialWidget : IControl, IDisposable
    {
        // COMPONENT STUCTURE
        // ┌ OhJContainer CONTAINER
        // ├ OhJContainer INNER
        // │└ OhJProgress (circular, indeterminate)
        // └ OhJlabel TITLE

        private JContainer iContainer;

        private TabHandlers iHandlers;

        private bool iIsMaster;

        private bool iLargeDial;

        private bool iMultiroom;

        private string iName;

        public NoVolumeDialWidget(TabHandlers aHandlers, bool aIsMaster, bool aLargeDial, bool aMultiroom, string aName)
        {
            iHandlers = aHandlers;
            iIsMaster = aIsMaster;
            iLargeDial = aLargeDial;
            iMultiroom = aMultiroom;
            iName = aName;
            CreateControls();
        }

        private void CreateControls()
        {
            // The class list depends on the flags. A dial that is not large gets volumedial-sm.
            // Only a large multiroom dial gets volumedial-master or volumedial-room, chosen by the
            // master flag. For example, large, multiroom and not master gives "disabled
            // common-link volumedial volumedial-room ".
            iContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass(
                "disabled common-link volumedial "
                + (!iLargeDial ? "volumedial-sm " : "")
                + (iMultiroom && iLargeDial && iIsMaster ? "volumedial-master " : "")
                + (iMultiroom && iLargeDial && !iIsMaster ? "volumedial-room " : ""));

            var inner = iHandlers.HandlerOhJ.CreateContainer().WithClass("volumedial-inner");
            var progress = iHandlers.HandlerOhJ.CreateProgress(new JProgressOptions { Circular = true });
            progress.MaxValue = 100;
            inner.Add(progress);
            iContainer.Add(inner);

            // A master dial is titled "Master" and ignores aName.
            var title = iIsMaster ? "Master" : iName;
            var dialTitle = iHandlers.HandlerOhJ.CreateLabel(title).WithClass("volumedial-title");
            iContainer.Add(dialTitle);
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        public void Dispose()
        {
            iContainer.Dispose();
        }
    }
}

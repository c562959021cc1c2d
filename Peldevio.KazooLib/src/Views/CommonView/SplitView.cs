/*
 * Wraps a two-pane border layout. The left pane has a pixel width that is set at creation and can
 * be changed later, and the middle pane is exposed as the right side. Both panes get CSS classes
 * for styling, and the layout is initialised once in CreateControls.
 */
using CyreTro.Os.App;
using CyreTro.Org;

namespace Peldevio.KazooLib.Views.CommonView
{
    public class SplitView : IControl
    {
        JBorderLayout iContainer;
        TabHandlers iHandlers;		
        public SplitView(TabHandlers aHandlers, uint aSplitterWidth)
        {
            iHandlers = aHandlers;
			CreateControls(aSplitterWidth);
        }

        void CreateControls(uint aSplitterWidth)
        {
            iContainer = iHandlers.HandlerOhJ.CreateBorderLayout(new JBorderLayoutOptions() { LeftWidth = string.Format("{0}px", aSplitterWidth) })
                .WithClass("view-split");

            iContainer.Left.AddClass("view-split-left");
            iContainer.Middle.AddClass("view-split-right");
            
            iContainer.Init();      
        }

        public void SetSplitterWidth(uint aSplitterWidth)
        {
            // The width is formatted as a pixel string the same way as the constructor's
            // LeftWidth, so 240 becomes "240px".
            iContainer.ResizeLeft(string.Format("{0}px", aSplitterWidth));
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        public JBorderLayout Container
        {
            get { return iContainer; }
        }

        public IContainerControl Left
        {
            get { return iContainer.Left; }
        }

        public IContainerControl Right
        {
            get { return iContainer.Middle; }
        }

        public void Dispose()
        {
            iContainer.Clear();
        }
    }
}

/*
 * A clickable container control with write-only position and disabled flags, events for scroll
 * start, scroll end and viewport updates, and vertical scrolling by a delta at a speed.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public interface IScroller : IContainerControl, IBasicControl, IClickableControl
    {
        int Position {set;}
        bool ScrollerDisabled {set;}
        event EventHandler<ScrollerEventArgs> ScrollStart;
        event EventHandler<ScrollerEventArgs> ScrollEnd;
        event EventHandler<ViewportEventArgs> ViewportUpdate;
        void Refresh();
        void ScrollVerticallyBy(int aDeltaScroll, int aAnimateSpeed);
    }
}

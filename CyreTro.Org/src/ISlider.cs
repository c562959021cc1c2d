/*
 * Adds a minimum, a label and a read-only switch to progress, plus events for a drag's start,
 * movement and end.
 */
using System;

namespace CyreTro.Org
{
    public interface ISlider : IProgress
    {
        int MinValue { get; set; } 
        void SetLabel(string value);
        void SetReadonly(bool ro);
        event EventHandler<EventArgs> DragStart;
        event EventHandler<EventArgs> Dragging;
        event EventHandler<EventArgs> DragEnd;
    }
}

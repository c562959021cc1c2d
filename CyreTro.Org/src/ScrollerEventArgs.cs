/*
 * Event argument types that carry scroller and viewport measurements; each value is set once in
 * the constructor and has a private setter, so handlers cannot change it.
 */
using System;

namespace CyreTro.Org
{
    public class ScrollerEventArgs : EventArgs
    {
        public ScrollerEventArgs(int aPosition, int aVelocity)
        {
            Position = aPosition;
            Velocity = aVelocity;
        }

        public int Position { get; private set; }
        public int Velocity { get; private set; }
    }

    public class ViewportEventArgs : EventArgs
    {
        /// <summary>
        /// Parameters come in the order height, width, position.
        /// </summary>
        public ViewportEventArgs(int aHeight, int aWidth, int aPosition)
        {
            Height = aHeight;
            Width = aWidth;
            Position = aPosition;
        }

        public int Height { get; private set; }
        public int Width { get; private set; }
        public int Position { get; private set; }
    }
}

/*
 * Event data carrying a SourceType, which defaults to MUSICLIBRARY rather than NONE until a sender
 * sets it.
 */
using System;

namespace Peldevio.KazooLib
{
    public class SourceTypeEventArgs : EventArgs
    {
        public SourceTypeEventArgs()
        {
            this.SourceType = SourceType.MUSICLIBRARY;
        }

        public SourceType SourceType
        {
            get;
            set;
        }
    }

}

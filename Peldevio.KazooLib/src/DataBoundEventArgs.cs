/*
 * Event data carrying one unsigned Total, zero until it is set.
 */
using System;

namespace Peldevio.KazooLib
{
    public class DataBoundEventArgs : EventArgs
    {
        public uint Total
        {
            get;
            set;
        }
     }
}

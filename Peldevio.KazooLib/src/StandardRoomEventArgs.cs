/*
 * Event data carrying an IStandardRoom, null until set. CurrentRoomEventArgs carries an
 * IRoomController instead.
 */
using System;
using Peldevio.KazooLib.Lib;
using CyreTro.Os.App;

namespace Peldevio.KazooLib
{
    public class StandardRoomEventArgs : EventArgs
    {
        public StandardRoomEventArgs()
        {
            Room = null;
        }

        public IStandardRoom Room
        {
            get;
            set;
        }
    }
}

/*
 * Event data carrying an IRoomController in Room, which stays null until assigned.
 */
using System;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib
{
	public class CurrentRoomEventArgs : EventArgs
	{
        public CurrentRoomEventArgs()
		{
			Room = null;
		}

        public IRoomController Room
		{
			get;
			set;
		}
	}
}
